/*
 * Writes localized strings into whichever text component is on the same object: UI Text,
 * TextMeshPro or TextMesh, checked in that order. Initialize runs lazily from OnEnable or any
 * setter. It caches the component type, applies textKey and subscribes to
 * Localize.OnLanguageChanged, and OnDestroy unsubscribes. Each update looks up the key in Localize
 * and can prefix the player's enum name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Tanknarok.Localization
{
    public class LocalizedText : MonoBehaviour
    {
        /// <summary>
        /// Localization key
        /// </summary>
        [Header("Localization Key")]
        public string textKey;

        /// <summary>
        /// UI Text object
        /// </summary>
        private Text textField;
        private TextMesh textMesh;
        private TMP_Text textMeshPro;
        private TextComponentType textComponentType;
        /// <summary>
        /// Guards Initialize so the event is subscribed only once.
        /// </summary>
        protected bool initialized = false;


        enum TextComponentType
        {
            UIText,
            TextMesh,
            TextMeshPro,
            NONE,
        }

        /// <summary>
        /// The first component found wins, so an object with both UI Text and TMP_Text is always
        /// treated as UI Text.
        /// </summary>
        protected void Initialize()
        {
            //Cache text component type
            textField = GetComponent<Text>();
            textComponentType = TextComponentType.UIText;
            if (textField == null)
            {
                textMeshPro = GetComponent<TMP_Text>();
                textComponentType = TextComponentType.TextMeshPro;
                if (textMeshPro == null)
                {
                    textMesh = GetComponent<TextMesh>();
                    textComponentType = TextComponentType.TextMesh;
                    if (textMesh == null)
                    {
                        // With NONE, UpdateText matches no case and writes nothing.
                        textComponentType = TextComponentType.NONE;
                        // Disable LocalizedText component if containing gameobject doesn't have text component attached.
                        enabled = false;
                    }
                }
            }

            // The setters call Initialize before assigning the new key, so the old textKey is
            // applied first and then immediately replaced.
            UpdateTextFromKey(textKey);

            // Stays subscribed while the object is disabled, until OnDestroy removes the handler.
            Localize.OnLanguageChanged += OnLanguageChanged;
            initialized = true;
        }

        void OnDestroy()
        {
            Localize.OnLanguageChanged -= OnLanguageChanged;
        }

        void OnEnable()
        {
            if (!initialized)
            {
                Initialize();
            }
            else
            {
                // Re-enabling reapplies textKey, so the text matches the current table.
                UpdateTextFromKey(textKey);
            }
        }

        protected virtual void OnLanguageChanged()
        {
            if (!initialized)
            {
                Initialize();
            }

            UpdateTextFromKey(textKey);
        }

        public void SetLocalizationKey(LocalizationKey key)
        {
            SetLocalizationKey(key.ToString());
        }

        public void SetLocalizationKey(LocalizationKey key, Players player)
        {
            SetLocalizationKey(key.ToString(), player);
        }

        public void SetLocalizationKey(string key)
        {
            if (!initialized)
            {
                Initialize();
            }

            textKey = key;
            UpdateTextFromKey(textKey);
        }

        public void SetLocalizationKey(string key, Players player)
        {
            if (!initialized)
            {
                Initialize();
            }

            textKey = key;
            UpdateTextFromKey(textKey, player);
        }

        public void UpdateTextFromKey(string key, Players player = Players.NONE)
        {
            // An empty key is skipped without a lookup or an error.
            if (key == "")
                return;

            if (Localize.GetLocalizedText(key, out string localizedText))
            {
                // The enum name is prefixed with no separator, so PLAYER2 with text "X" gives
                // "PLAYER2X".
                if (player != Players.NONE)
                    localizedText = player.ToString() + localizedText;
                UpdateText(localizedText);
            }
            else
            {
                // A missing key leaves the displayed text unchanged.
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LOCALIZATION))
                {
                    Debug.LogError("Localization key (" + key + ") does not exist.", gameObject);
                }
            }
        }

        void UpdateText(string text)
        {
            switch (textComponentType)
            {
                case TextComponentType.UIText:
                    if (textField == null)
                    {
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LOCALIZATION))
                        {
                            Debug.LogError("UI Text doesn't exist", gameObject);
                        }
                    }

                    textField.text = text;
                    break;
                case TextComponentType.TextMesh:
                    textMesh.text = text;
                    break;
                case TextComponentType.TextMeshPro:
                    textMeshPro.text = text;
                    break;
            }
        }
    }
}
