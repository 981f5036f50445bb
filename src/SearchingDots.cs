/*
 * Animates a searching indicator of one to three dots, advancing every updateFreq seconds. It
 * restarts at one dot whenever the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SearchingDots : MonoBehaviour
{
    [Tooltip("Update frequency in seconds")]
    [SerializeField] float updateFreq = 1;
    int maxTicks = 3;

    Text textField;
    float timer;
    int tick;

    void OnEnable()
    {
        HardReset();
    }

    private void Update()
    {
        UpdateAndCheckTimer();
    }

    void UpdateAndCheckTimer()
    {
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            // tick cycles 0, 1, 2, 0. UpdateText writes tick + 1 dots separated by spaces, so tick
            // 2 gives ". . .".
            tick = (tick + 1) % maxTicks;
            UpdateText();
            ResetTimer();
        }
    }

    private void UpdateText()
    {
        // The Text is fetched on first use; RequireComponent ensures one is present on the object.
        if (textField == null)
        {
            textField = GetComponent<Text>();
        }
        string newText = ".";
        for (int i = 1; i < tick + 1; i++)
        {
            newText += " .";
        }
        textField.text = newText;
    }

    void ResetTimer() { timer = updateFreq; }

    void HardReset()
    {
        ResetTimer();
        tick = 0;
        UpdateText();
    }
}
