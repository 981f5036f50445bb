using UnityEngine;

/// <summary>
/// Jitters this object's local position like a running motor while enabled and shaking.
/// globalMultiplier (0..1) scales every motor shake at once.
/// </summary>
public class MotorShake : MonoBehaviour
{
    public static float globalMultiplier = 1f;

    [SerializeField]
    private float amplitude = 0.05f;
    [SerializeField]
    private float frequency = 30f;
    [SerializeField]
    private bool shaking = true;

    private Vector3 appliedOffset;

    public void ToggleShake(bool value)
    {
        shaking = value;
        if (!shaking)
        {
            ApplyOffset(Vector3.zero);
        }
    }

    private void Update()
    {
        if (!shaking)
        {
            return;
        }

        float t = Time.time * frequency;
        Vector3 offset = new Vector3(Mathf.PerlinNoise(t, 0f) - 0.5f, Mathf.PerlinNoise(t, 10f) - 0.5f, Mathf.PerlinNoise(t, 20f) - 0.5f);
        ApplyOffset(offset * (2f * amplitude * globalMultiplier));
    }

    private void OnDisable()
    {
        ApplyOffset(Vector3.zero);
    }

    /// <summary>
    /// Replaces the last offset instead of adding to it, so other movement of this object is kept.
    /// </summary>
    private void ApplyOffset(Vector3 offset)
    {
        transform.localPosition += offset - appliedOffset;
        appliedOffset = offset;
    }
}
