/*
 * Briefly tints an Image and/or Text to a flash color, then restores the color captured on first
 * enable or Show once a timer in unscaled time runs out. Flash sets the color and restarts the
 * timer, Update counts it down while either target differs from the normal color, and ResetColor
 * puts both back.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlashingUI : MonoBehaviour
{
    [SerializeField] float triggerTime = 0.1f;
    [SerializeField] Image uiImage = null;
    [SerializeField] Text uiText = null;

    private float timer;
    private Color normalColor;
    [SerializeField] Color flashColor;

    private bool initialized = false;

    void Initialze()
    {
        if(uiImage != null)
        {
            // When both targets are set, the image's color becomes the normal color for the text
            // too.
            normalColor = uiImage.color;
        }
        else if (uiText != null)
        {
            normalColor = uiText .color;
        }
        initialized = true;
    }

    private void OnEnable()
    {
        if (!initialized)
            Initialze();

        ResetColor();
    }

    /// <summary>
    /// This enables usage of My flashing UI script
    /// </summary>
    public void Show()
    {
        if (!initialized)
            Initialze();

        if (uiImage != null)
        {
            uiImage.enabled = true;
        }

        ResetColor();
    }

    
    public void Hide()
    {
        if (uiImage != null)
        {
            uiImage.enabled = false;
        }
    }

    public void Flash()
    {
        ColorizeUI(flashColor);
    }
    public void Flash(Color flashColor)
    {
        ColorizeUI(flashColor);
    }

    private void ColorizeUI(Color color)
    {
        if (uiImage != null)
        {
            uiImage.color = color;
        }
        if (uiText != null)
        {
            uiText.color = color;
        }
        timer = triggerTime;
    }

    void Update()
    {
        if(uiImage != null && uiImage.color != normalColor || uiText != null && uiText.color != normalColor)
        {
            // Unscaled time keeps the flash ending while the game is paused or time-scaled; with
            // triggerTime 0.1 the reset comes just after 0.1 real seconds.
            timer -= Time.unscaledDeltaTime;
            if (timer < 0)
            {
                ResetColor();
            }
        }
    }

    private void ResetColor()
    {
        if (uiImage != null)
        {
            uiImage.color = normalColor;
        }
        if (uiText != null)
        {
            uiText.color = normalColor;
        }
    }
}
