/*
 * Plays a short bump animation when the bumper's collider is entered or externally triggered.
 * Either trigger resets a countdown to duration. While it runs, Update evaluates the curve over
 * normalised time from 0 to 1. The value is added to the bumper's x and z scale and subtracted
 * from the frame's y scale. It also raises emissive intensity on a material copy that the frame
 * star and the bumper rim share.
 */
using UnityEngine;

public class PinballBumperVisual : IC_Base
{
    [SerializeField] float duration = 0.4f;
    [SerializeField] float emissionCurveMultiplier = 3f;

    [SerializeField] Transform frameVisual;
    [SerializeField] Transform frameStarVisual;
    [SerializeField] Transform bumperVisual;
    [SerializeField] Transform bumperRimVisual;

    [SerializeField] AnimationCurveVariable bumperAnimation;

    float timer;
    Vector3 initialBumperScale, initialFrameScale, bumperScale, frameScale;

    Material materialInstance;

    float initialEmissionMultiplier;

    private void Start()
    {
        initialBumperScale = bumperVisual.localScale;
        initialFrameScale = frameVisual.localScale;

        bumperScale = new Vector3(1f, 0f, 1f);
        frameScale = new Vector3(0f, -1f, 0f);

        Initialize();

        MeshRenderer frameRenderer = frameStarVisual.GetComponent<MeshRenderer>();
        MeshRenderer bumperRenderer = bumperRimVisual.GetComponent<MeshRenderer>();

        // One new Material is assigned to both renderers, so a single SetFloat drives both glows
        // without editing the source material.
        materialInstance = new Material(frameRenderer.material);

        frameRenderer.material = materialInstance;
        bumperRenderer.material = materialInstance;

        initialEmissionMultiplier = materialInstance.GetFloat("_EmissiveMultiplier");
    }

    protected override void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
        timer = duration;
    }

    protected override void OnExternalTrigger(InteractableCollider ic, GameObject gameObject)
    {
        timer = duration;
    }

    private void Update()
    {
        if (timer > 0f)
        {
            timer = Mathf.Max(timer - Time.deltaTime, 0f);

            // With duration 0.4 and timer 0.1, t = 0.75. On the last frame timer clamps to 0, so t
            // reaches exactly 1.
            float t = (duration - timer) / duration;

            float animValue = bumperAnimation.Variable.Evaluate(t);

            bumperVisual.localScale = initialBumperScale + (bumperScale * animValue);
            frameVisual.localScale = initialFrameScale + (frameScale * animValue);

            float emission = initialEmissionMultiplier + (animValue * emissionCurveMultiplier);
            materialInstance.SetFloat("_EmissiveMultiplier", emission);
        }
    }
}
