using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Entry of a numeric room code. Return or keypad Enter hands in a complete code through
/// OnInputFinished; Escape gives up through OnInputCancelled. The owner closes the entry by
/// deactivating its GameObject.
/// </summary>
public class NumberInputFieldManager : MonoBehaviour
{
    [SerializeField]
    private InputField inputField;

    /// <summary>
    /// Digits in a room code.
    /// </summary>
    [SerializeField]
    private int codeLength = 6;

    public Action<string> OnInputFinished;
    public Action OnInputCancelled;

    private void OnEnable()
    {
        inputField.text = "";
        inputField.ActivateInputField();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnInputCancelled?.Invoke();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            string code = inputField.text;
            // An incomplete or non-numeric code is kept for the player to correct.
            if (code.Length == codeLength && IsNumber(code))
            {
                OnInputFinished?.Invoke(code);
            }
            else
            {
                inputField.ActivateInputField();
            }
        }
    }

    private bool IsNumber(string code)
    {
        foreach (char c in code)
        {
            if (c < '0' || c > '9')
            {
                return false;
            }
        }
        return true;
    }
}
