/*
 * Fades a sprite in from fully transparent each time it is enabled, raising alpha by
 * increaseMultiplier per second until it reaches the original alpha of 1.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class FadeInSpriteRenderer : MonoBehaviour
{
    float originalAlpha = 1f;
    private SpriteRenderer spriteRenderer;
    private float currentAlpha;

    [SerializeField] private float increaseMultiplier = 1f;
    
    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void OnEnable()
    {
        // Zeroing alpha on enable prevents a frame showing the alpha left over from the previous
        // fade.
        currentAlpha = 0f;
        UpdateSpriteAlpha();
        ResetAlpha();
    }

    // Update is called once per frame
    void Update()
    {
        if (currentAlpha < originalAlpha)
        {
            // With increaseMultiplier 2, the fade takes about half a second.
            currentAlpha += Time.deltaTime * increaseMultiplier;
        }
        UpdateSpriteAlpha();
    }

    private void UpdateSpriteAlpha()
    {
        Color color = spriteRenderer.color;
        color.a = currentAlpha;
        spriteRenderer.color = color;
    }

    private void ResetAlpha()
    {
        Color color = spriteRenderer.color;
        color.a = 0f;
        spriteRenderer.color = color;
    }
}
