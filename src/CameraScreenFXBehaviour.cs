using UnityEngine;

/// <summary>
/// Glitch over the camera image while a level or lobby changes. ToggleGlitch fades the glitch in
/// or out over Duration; InstantToggleGlitch sets it at once.
/// </summary>
public class CameraScreenFXBehaviour : MonoBehaviour
{
    [SerializeField] private Material glitchMaterial;
    [SerializeField] private float duration = 0.3f;

    private bool glitchActive;
    private float glitchAmount;

    public float Duration
    {
        get { return duration; }
    }

    public void ToggleGlitch(bool value)
    {
        glitchActive = value;
    }

    public void InstantToggleGlitch(bool value)
    {
        glitchActive = value;
        glitchAmount = value ? 1f : 0f;
        ApplyGlitch();
    }

    private void Update()
    {
        float target = glitchActive ? 1f : 0f;

        if (glitchAmount != target)
        {
            glitchAmount = Mathf.MoveTowards(glitchAmount, target, Time.deltaTime / duration);
            ApplyGlitch();
        }
    }

    private void ApplyGlitch()
    {
        if (glitchMaterial != null)
        {
            glitchMaterial.SetFloat("_GlitchAmount", glitchAmount);
        }
    }
}
