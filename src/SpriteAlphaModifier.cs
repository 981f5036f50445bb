/*
 * Fades a sprite's alpha between 0 and the alpha it started with over fadeDuration seconds.
 * Enabling resets the timer to 0 and fades in. Toggle(false) or disabling runs the timer back down
 * to fade out.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteAlphaModifier : MonoBehaviour
{

    [SerializeField] private float fadeDuration = 1f;
    
    private SpriteRenderer spriteRenderer;
    private float targetAlpha;
    private float timer;
    private bool active;

    /// <summary>
    /// true fades toward the original alpha and false toward transparent; either way the fade
    /// resumes from the current timer.
    /// </summary>
    public void Toggle(bool value)
    {
        active = value;
    }

    private void OnEnable()
    {
        active = true;
        timer = 0f;
        UpdateSpriteAlpha();
    }

    private void OnDisable()
    {
        active = false;
    }

    void Update()
    {
        if (timer <= fadeDuration && active)
        {
            float value = active ? 1 : -1;
            // The timer is clamped to [0, fadeDuration], and alpha is the matching fraction of the
            // original. For example, an original alpha of 0.8 with duration 1 and timer 0.5 gives
            // 0.4.
            timer = Mathf.Clamp(timer + Time.deltaTime * value, 0f, fadeDuration);
            UpdateSpriteAlpha();

            float tLerp = timer / fadeDuration;
            float alpha = Mathf.Lerp(0f, targetAlpha, tLerp);

            Color spriteColor = spriteRenderer.color;
            spriteColor.a = alpha;
            spriteRenderer.color = spriteColor;
        }
        else if(timer >= 0f && !active)
        {
            float value = active ? 1 : -1;
            timer = Mathf.Clamp(timer + Time.deltaTime * value, 0f, fadeDuration);
            UpdateSpriteAlpha();

            float tLerp = timer / fadeDuration;
            float alpha = Mathf.Lerp(0f, targetAlpha, tLerp);

            Color spriteColor = spriteRenderer.color;
            spriteColor.a = alpha;
            spriteRenderer.color = spriteColor;
        }
    }
    private void UpdateSpriteAlpha()
    {
        // The original alpha is captured only on the first call, from OnEnable, before any fading
        // has changed it.
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            targetAlpha = spriteRenderer.color.a;
        }

        float tLerp = timer / fadeDuration;
        float alpha = Mathf.Lerp(0f, targetAlpha, tLerp);

        Color spriteColor = spriteRenderer.color;
        spriteColor.a = alpha;
        spriteRenderer.color = spriteColor;
    }

}
