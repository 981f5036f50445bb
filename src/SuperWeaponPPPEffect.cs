/*
 * Switches the scene's post-processing volume to a super weapon profile for a timed span, then
 * back to the default profile. The effect state is static, so any shot can start or end it through
 * the static methods. The instance's Update applies the requested profile and counts down the
 * time. Loading a new scene also resets it. A new request replaces the running effect only if its
 * duration is at least the time left. Only the shot that started the effect can end it early.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

// UTILITY SCRIPT

public class SuperWeaponPPPEffect : MonoBehaviour {
    public enum EffectType { Default, IonCannon, HyperBeam }

    private static float effectLerpTimer = 0f;
    private static float effectLerpDuration = 1f;

    private static float timer = 0f;
    private static float effectDuration = 0f;
    private static bool active = false;
    /// <summary>
    /// Set by the static InitializeEffect and cleared by the next Update. The flag is needed
    /// because static code cannot reach this instance's volume.
    /// </summary>
    private static bool changePPP = false;
    private static EffectType effectType = EffectType.IonCannon;
    private static bool usingAntialiasing = true, usingAmbientOcclusion = true, usingBloom = true;
    private static BaseShot effectActivatedBy = null;

    public EffectType GetEffectType => effectType;

    [SerializeField] private PostProcessProfile lerpProfile;
    [SerializeField] private PostProcessProfile ionCannonPostProcessing;
    [SerializeField] private PostProcessProfile hyperBeamPostProcessing;
    [SerializeField] private PostProcessProfile defaultPostProcessing;

    private PostProcessProfile currentPostProcessing;
    private PostProcessVolume postProcessing;

    private LevelManager levelManager;

    private void Start() {
        if (postProcessing == null)
            postProcessing = GetComponent<PostProcessVolume>();
        levelManager = FindObjectOfType<LevelManager>();
        // Resets the effect whenever a scene loads. The Theme overload of ResetPPP exists to match
        // this event's signature.
        levelManager.OnLoadNewScene += ResetPPP;
    }
    private void OnDestroy() {
        levelManager.OnLoadNewScene -= ResetPPP;
    }

    public static void InitializeEffect(EffectType effect, BaseShot activatedBy, float duration) {
        // Example: a 5 s effect that is 2 s in has 3 s left, so a 2 s request is ignored and a 3 s
        // or longer one restarts the timer. With nothing running, both values are 0 and any
        // non-negative duration passes.
        if (duration < effectDuration - timer)
            return;

        if(active == false) {
            active = true;
        }
        effectActivatedBy = activatedBy;
        timer = 0;
        effectDuration = duration;
        effectType = effect;
        changePPP = true;
    }

    public static void EndEffect(BaseShot activatedBy) {
        // Compared by reference, so a shot whose effect was replaced cannot cut short the newer
        // one.
        if (effectActivatedBy != activatedBy)
            return;

        // Makes the effect look expired, so the next Update reaches ResetPPP from the instance
        // side.
        timer = effectDuration;
        effectActivatedBy = null;
    }

    private void Update() {
        if (changePPP) {
            changePPP = false;
            ChangePostProcessing();
        }
        if (!active)
            return;
        timer += Time.deltaTime;
        // Reached either by counting down or on the first frame after EndEffect.
        if (timer >= effectDuration) {
            ResetPPP();
        }
    }

    private void ChangePostProcessing() {
        // Restarts the blend progress for the newly chosen profile.
        effectLerpTimer = 0f;
        switch (effectType) {
            case EffectType.IonCannon:
                postProcessing.profile = ionCannonPostProcessing;
                break;
            case EffectType.HyperBeam:
                postProcessing.profile = hyperBeamPostProcessing;
                break;
            case EffectType.Default:
                postProcessing.profile = defaultPostProcessing;
                break;
        }
    }
    private ChromaticAberration chromaticAberration;
    private Vignette vignette;
    private void LerpPostProcessingProfile() {
        Debug.Log("lerp");
        // Each setting moves the fraction t of its remaining distance toward the current profile's
        // value. Example: with t = 0.5, an intensity of 0 heading for 1 becomes 0.5. The lerp
        // profile's settings are fetched once and cached.
        float t = effectLerpTimer / effectLerpDuration;

        if(chromaticAberration == null)
            chromaticAberration = lerpProfile.GetSetting<ChromaticAberration>();
        chromaticAberration.intensity.value = Mathf.Lerp(chromaticAberration.intensity,
                                                        currentPostProcessing.GetSetting<ChromaticAberration>().intensity.value,
                                                        t);



        if(vignette == null)
            vignette = lerpProfile.GetSetting<Vignette>();
        vignette.intensity.value = Mathf.Lerp(vignette.intensity,
                                            currentPostProcessing.GetSetting<Vignette>().intensity.value,
                                            t);
        vignette.smoothness.value = Mathf.Lerp(vignette.smoothness,
                                            currentPostProcessing.GetSetting<Vignette>().smoothness.value,
                                            t);
    }
    /// <summary>
    /// Writes into the cached lerp-profile settings, so LerpPostProcessingProfile must have fetched
    /// them first.
    /// </summary>
    private void SetLerpValues(float caIntensity, float vignetteIntensity, float vignetteSmoothness) {
        chromaticAberration.intensity.value = caIntensity;
        vignette.intensity.value = vignetteIntensity;
        vignette.smoothness.value = vignetteSmoothness;
    }

    /// <summary>
    /// Zeroing the timer and duration lets the next InitializeEffect accept any non-negative
    /// duration. It also restores the default profile.
    /// </summary>
    private void ResetPPP() {
        Debug.Log("reset");
        active = false;
        timer = 0;
        effectDuration = 0;
        effectLerpTimer = 0;
        postProcessing.profile = defaultPostProcessing;
    }

    /// <summary>
    /// Does the same reset, in the form the level manager's scene-load event expects.
    /// </summary>
    private void ResetPPP(Theme theme) {
        active = false;
        timer = 0;
        effectDuration = 0;
        effectLerpTimer = 0;
        postProcessing.profile = defaultPostProcessing;
    }
}
