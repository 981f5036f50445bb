using UnityEngine;
using Bolt;
using FMODUnity;

/// <summary>
/// Block that is pushed by tanks touching its trigger.
/// </summary>
public class SlipperyBlock : IC_Base
{
    [SerializeField]
    private float maxSpeed = 15;

    [SerializeField]
    Triggerable slipperyTrigger;

    [Header("Movement"), SerializeField]
    AnimationCurve movementMultiplierCurve;
    [SerializeField]
    float movementMultiplier;

    private Rigidbody rbody;
    private float lastVelocityMagnitude;


    /// <summary>
    /// Initialize runs before anything else so the IC_Base trigger callbacks are ready. The
    /// fallback trigger comes from this object.
    /// </summary>
    void Start() 
    {
        Initialize();
        rbody = GetComponent<Rigidbody>();
        if (slipperyTrigger == null) 
        {
            slipperyTrigger = GetComponent<Triggerable>();
        }
        
        slipperyTrigger.OnTriggered += ToggleSlippery;

        // Applies the starting drag state once, since OnTriggered fires only when the trigger
        // changes.
        ToggleSlippery();
    }

    protected override void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
        ApplyForce(other, movementMultiplier);
    }

    protected override void OnCustomTriggerStay(InteractableCollider ic, Collider other)
    {
        // While a tank stays in contact, force is applied every fifth rendered frame, so a resting
        // tank does not push the block every frame.
        if (Time.renderedFrameCount % 5 == 0)
        {
            ApplyForce(other, movementMultiplier);
        }
    }

    /// <summary>
    /// Applies a force from an object towards the center of this object.
    /// </summary>
    private void ApplyForce(Collider other, float multiplier)
    {

        // Colliders without a TankBehaviour throw here and are ignored, so only tanks push the
        // block.
        try
        {
            var velocity = other.GetComponent<TankBehaviour>().currentVelocity.magnitude; //The velocity of the object
            var direction = (transform.position - other.ClosestPoint(transform.position)); //A vector from the collision point to the center of this object

            // Speed as a fraction of maxSpeed, capped at 1. A tank at 7.5 with maxSpeed 15 samples
            // the curve at 0.5.
            var velocityDampenPercent = Mathf.Min(velocity / maxSpeed, 1); //Velocity to percent of maxvelocity
            var curvePerform = movementMultiplierCurve.Evaluate(velocityDampenPercent); //Gets the Y point on the graph by X = percentage

            rbody.AddForce(direction.normalized * velocity * curvePerform, ForceMode.Impulse); //Moves this object by direction, velocity and curvemultiplier
        }
        catch
        {
        }
        
    }

    private void ToggleSlippery() 
    {
        if (slipperyTrigger.TriggerableBool)
        {
            // Low drag lets the block slide far when the trigger is on. High drag stops it quickly
            // when off.
            rbody.drag = 0.3f;
        }
        else
        {
            rbody.drag = 5f;
        }
    }
}
