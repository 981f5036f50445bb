/*
 * Reads an ID typed into an input field and passes it to OnTypeIDDone when Enter is pressed and
 * the text is exactly six characters long. Any other length shows an error panel for two seconds
 * and puts the caret back at the end of the field. Ctrl+V replaces the field's text with the
 * system clipboard.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Tanknarok.Network
{
    public class Network_IDConnect : MonoBehaviour
    {
        [SerializeField] private InputField inputField;
        [SerializeField] private InitBolt boltInitializer;

        [SerializeField] private GameObject errorUI;
        private float errorVisibleTime = 2f;
        private float errorTimer = 0;

        public Action<string> OnTypeIDDone;

        private void Start()
        {
            errorUI.SetActive(false);

            // Without a Bolt initializer the whole object is disabled, so Update never runs.
            if (boltInitializer == null)
            {
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (inputField.text.Length != 6)
                {
                    errorUI.SetActive(true);

                    errorTimer = errorVisibleTime;

                    inputField.ActivateInputField();
                    inputField.MoveTextEnd(true);

                    return;
                }

                OnTypeIDDone?.Invoke(inputField.text);
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.V))
            {
                inputField.text = GUIUtility.systemCopyBuffer;
            }

            if (errorUI.activeSelf)
            {
                // Clamping at zero lets the exact equality test below end the error display.
                errorTimer = Mathf.Max(errorTimer - Time.deltaTime, 0);

                if (errorTimer == 0)
                {
                    errorUI.SetActive(false);
                }
            }
        }
    }
}
