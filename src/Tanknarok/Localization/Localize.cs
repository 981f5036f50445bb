/*
 * Holds the active language's string table in static state. ChangeLanguage loads the language file
 * through LocalizeUtils, falls back to English if it is missing, rebuilds CurrentLanguageStrings
 * and raises OnLanguageChanged for listeners such as LocalizedText. GetLocalizedText loads English
 * on first use if ChangeLanguage has not yet run.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Tanknarok.Localization
{
    public class Localize : MonoBehaviour
    {
        public static SystemLanguage currentLanguage;

        // Per language dictionary of strings
        public static Dictionary<string, string> CurrentLanguageStrings = new Dictionary<string, string>();
        private static TextAsset currentLocalizationText;

        private static bool initialized = false;

        public static Action OnLanguageChanged;

        private static void Initialize()
        {
            // Load English at first
            ChangeLanguage(SystemLanguage.English);
            initialized = true;
        }

        public static void ChangeLanguage(SystemLanguage selectedLanguage)
        {
            // Loader initialized.
            initialized = true;

            // The flag is set before loading, so even a failed load counts as initialized, and
            // later lookups use whatever table was already there.
            currentLanguage = selectedLanguage;
            currentLocalizationText = LocalizeUtils.FindLocalizationFile(currentLanguage);
            // If the requested language has no file, this falls back to English and logs a
            // warning.
            if (currentLocalizationText == null)
            {
                currentLanguage = SystemLanguage.English;
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LOCALIZATION))
                {
                    Debug.LogWarning($"Missing locale '{selectedLanguage}', loading English.");
                }

                currentLocalizationText = LocalizeUtils.FindLocalizationFile(currentLanguage);
            }

            // If English is missing too, the table stays as it was and no change event is raised.
            if (currentLocalizationText != null)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LOCALIZATION))
                {
                    Debug.Log("Current language is: " + currentLanguage);
                }

                // The whole table is replaced at once, so lookups never see a mix of two
                // languages.
                CurrentLanguageStrings = LocalizeUtils.GenerateDictionaryFromLanguageFile(currentLocalizationText);
                OnLanguageChanged?.Invoke();
            }
            else
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LOCALIZATION))
                {
                    Debug.LogError($"Locale Language '{selectedLanguage.ToString()}' not found!");
                }
            }
        }

        public static bool GetLocalizedText(string key, out string localizedText)
        {
            if(!initialized)
            {
                Initialize();
            }

            // On a missing key this returns false and leaves localizedText null.
            if (CurrentLanguageStrings.TryGetValue(key, out localizedText))
            {
                return true;
            }

            return false;
        }
    }
}
