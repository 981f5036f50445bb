using UnityEngine;

/// <summary>
/// Trauma-based camera shake. Impacts anywhere add trauma through the static AddTrauma; trauma
/// (0..1) decays over time, and the shake grows with its square, read by the camera strategy as
/// FinalPositionalShake and FinalRotationShake.
/// </summary>
public class ScreenShaker : MonoBehaviour
{
    [SerializeField]
    private float maxOffset = 0.5f;
    [SerializeField]
    private float maxAngle = 2f;
    [SerializeField]
    private float frequency = 25f;
    /// <summary>
    /// Trauma lost per second; at 1 a full shake dies out in one second.
    /// </summary>
    [SerializeField]
    private float traumaDecay = 1f;
    /// <summary>
    /// The player's screen-shake setting in percent; 0 turns the shake off.
    /// </summary>
    [SerializeField]
    private IntVariable screenShake;

    private static float trauma;
    private static IntVariable strength;

    public Vector3 FinalPositionalShake { get; private set; }
    public Quaternion FinalRotationShake { get; private set; } = Quaternion.identity;

    private void Awake()
    {
        strength = screenShake;
    }

    /// <summary>
    /// The trauma added is scaled by the screen-shake setting.
    /// </summary>
    public static void AddTrauma(float amount)
    {
        trauma = Mathf.Clamp01(trauma + amount * strength.Variable / 100f);
    }

    private void Update()
    {
        trauma = Mathf.Max(trauma - traumaDecay * Time.deltaTime, 0f);
        float shake = trauma * trauma;
        float t = Time.time * frequency;

        FinalPositionalShake = new Vector3(Noise(0f, t), Noise(1f, t), Noise(2f, t)) * (maxOffset * shake);
        FinalRotationShake = Quaternion.Euler(Noise(3f, t) * maxAngle * shake, Noise(4f, t) * maxAngle * shake, Noise(5f, t) * maxAngle * shake);
    }

    /// <summary>
    /// Smooth noise in -1..1, one channel per seed.
    /// </summary>
    private static float Noise(float seed, float t)
    {
        return Mathf.PerlinNoise(seed * 10f, t) * 2f - 1f;
    }
}
