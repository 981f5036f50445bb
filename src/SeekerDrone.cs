/*
 * A networked drone that chases whatever its targeting strategy returns, tilting toward it and
 * spinning its sawblade faster as it speeds up. Start clones the movement and targeting strategy
 * assets so each drone has its own copies, then starts Delay, which sets active. FixedUpdate runs
 * only on the server or offline. While a target exists it ramps acceleration up and moves through
 * the movement strategy; after losing it, the drone coasts for up to timeout seconds, then ramps
 * down and stops its audio. A child trigger calls StunDrone, which sets stunned and schedules
 * ShakeOfStun to clear it two seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;
using FMODUnity;

public class SeekerDrone : EntityBehaviour<IFactoryDroneState>
{
    //Variables
    private float stunShakeMultiplier;
    /// <summary>
    /// Ramp of roughly 0 to 1 that drives all three tilt and speed curves. It rises 1.5 per second
    /// while a target is held and falls 1 per second otherwise. It is checked before each step, so
    /// it can overshoot either end slightly.
    /// </summary>
    private float acceleration;

    [SerializeField]
    private AnimationCurveVariable accelerationCurve;
    [SerializeField]
    private AnimationCurveVariable deAccelerationCurve;
    [SerializeField]
    private AnimationCurveVariable rotationCurve;
    [SerializeField]
    private AnimationCurveVariable stunCurve;

    //Strategies
    [Header("Strategies"), SerializeField]
    private AIMovementStrategy movement;
    [SerializeField]
    private AITargetingStrategy targeting;
    [SerializeField]
    private Transform visual;
    private Rigidbody rbody;
    [HideInInspector]
    public string movementStrategyPath = "";
    [HideInInspector]
    public string targetingStrategyPath = "";

    //Particles
    [Header("Particles"), SerializeField]
    private ParticleSystem foundTargetParticle;
    [SerializeField]
    private ParticleSystem lostTargetParticle;
    /// <summary>
    /// Replaced in Start by the child rotation script's RPM, so it holds the base blade speed that
    /// FixedUpdate scales by acceleration.
    /// </summary>
    private float sawbladeRPM = 120f;

    [SerializeField]
    private ParticleSystem stunParticle;
    private IC_GeneralTrigger ic_selfStun;
    private RotationAroundAxis rotationScript;

    //Ticker
    private Transform target;
    /// <summary>
    /// Seconds spent coasting since the target was lost; FoundTarget resets it to zero.
    /// </summary>
    private float targetLastSeenTimer;
    private Vector3 targetDirection = Vector3.zero;
    private Vector3 rotationAxis = Vector3.zero;
    /// <summary>
    /// Flat (y = 0) position from the previous coasting step; if the drone hasn't moved since then,
    /// the coasting branch is skipped.
    /// </summary>
    private Vector3 lastPos = Vector3.zero;
    private bool stunned;
    //How many seconds the drone keeps moving after the target is no longer seen
    private float timeout = 3f;
    private bool active;

    private Vector3 targetLastSeen = Vector3.zero;

    //Audio
    [Header("Audio"), SerializeField, EventRef]
    private string moveSound;
    [SerializeField, EventRef]
    private string alertSound;
    [SerializeField, EventRef]
    private string stunSound;
    private StudioEventEmitter droneAudioSource;

    /// <summary>
    /// Binds the Bolt state's Transform property to this transform, so its position and rotation
    /// replicate.
    /// </summary>
    public override void Attached() {
        state.SetTransforms(state.Transform, transform);
    }

    /// <summary>
    /// Holds the drone inactive for three seconds under Bolt. A client shortens the wait by half
    /// its ping so it starts about when the server does: a PingNetwork of 0.2 gives Mathf.Abs(3 -
    /// 0.1) = 2.9 seconds. Offline, active is set at once.
    /// </summary>
    IEnumerator Delay() 
    {
        if (BoltNetwork.IsRunning) 
        {
            var serverLag = 0f;

            if (BoltNetwork.IsClient) 
            {
                serverLag = BoltNetwork.Server.PingNetwork / 2;
            }

            if (BoltNetwork.IsClient)
            {
                yield return new WaitForSeconds(Mathf.Abs(3 - serverLag));
            }
            else
            {
                yield return new WaitForSeconds(3);
            }
        }

        active = true;
    }

    /// <summary>
    /// StunDrone is subscribed before anything else. The clones must exist before Init, and Delay
    /// starts last so active is set only after setup.
    /// </summary>
    void Start() {
        ic_selfStun = GetComponentInChildren<IC_GeneralTrigger>();
        ic_selfStun.OnTriggered += StunDrone;

        rotationScript = GetComponentInChildren<RotationAroundAxis>();
        sawbladeRPM = rotationScript.RPM;
        
        rbody = GetComponent<Rigidbody>();
        targetDirection = rbody.position;

        //Makes sure each drone has his own instance of the movement and targeting strategy
        movement = Instantiate(movement);
        targeting = Instantiate(targeting);

        // The movement strategy is seeded with the drone's starting position.
        movement.Init(rbody.position);
        targeting.Init();

        droneAudioSource = GetComponent<StudioEventEmitter>();
        // The emitter holds the move sound, which FixedUpdate plays only while a target is chased.
        droneAudioSource.Event = moveSound;

        StartCoroutine(Delay());
    }

    /// <summary>
    /// Unsubscribes so the child trigger no longer calls into this drone.
    /// </summary>
    void OnDestroy() {
        ic_selfStun.OnTriggered -= StunDrone;
    }

    void FixedUpdate()
    {
        // Clients skip all of this, as does everyone before Delay finishes; a client gets the
        // drone's transform through the replicated state.
        if ((BoltNetwork.IsClient && BoltNetwork.IsRunning) || !active) return;

        var rotation = rotationCurve.Variable.Evaluate(acceleration);
        var accelerationCurveValue = accelerationCurve.Variable.Evaluate(acceleration);
        // The slow-down curve reads 1 minus the ramp, so at acceleration 0.25 it is evaluated at
        // 0.75.
        var deAccelerationCurveValue = deAccelerationCurve.Variable.Evaluate(1 - acceleration);

        // The drone moves only through MovePosition, so any velocity picked up from collisions is
        // cleared each step.
        if (rbody.velocity != Vector3.zero) {
            rbody.velocity = Vector3.zero;
        }

        //Gets the current target
        var t = targeting.GetTarget(transform);

        //If drone is not stunned, either chase player or move to next waypoint
        if (!stunned) 
        {
            //If target is not null, chase it, else disable target
            if (t != null) 
            {
                //Chase target and Incerase acceleration over time
                if (acceleration < 1)
                {
                    acceleration += Time.deltaTime * 1.5f;
                }

                if (!droneAudioSource.IsPlaying()) droneAudioSource.Play();

                // A new or changed target triggers FoundTarget once, which resets the coasting
                // timer and plays the alert.
                if (target == null || target != t) 
                {
                    target = t;
                    FoundTarget();
                }

                //Sets the drone to face its target
                targetLastSeen = new Vector3(target.position.x, 0, target.position.z);
                // The cross product with up gives a horizontal axis perpendicular to the direction
                // to the target, so rotating about it tilts the drone in the plane of that
                // direction.
                var rotAxis = Vector3.Cross((target.position - rbody.position).normalized, Vector3.up);

                // A zero axis means none has been set yet, so it is taken at once. After that it
                // turns toward the new axis at 2 units per second instead of snapping.
                if (rotationAxis != Vector3.zero)
                {
                    rotationAxis = Vector3.MoveTowards(rotationAxis, rotAxis, Time.deltaTime * 2);
                }
                else
                {
                    rotationAxis = rotAxis;
                }
                // The tilt reaches -20 degrees when the rotation curve returns 1.
                transform.rotation = Quaternion.AngleAxis(-20 * rotation, rotationAxis);

                rbody.MovePosition(movement.Move(rbody.position, t, accelerationCurveValue));
                targetDirection = rbody.position;
            }

            //Target you are seeking has been lost, continue to target last seen location
            else if (t == null
                && new Vector3(rbody.position.x, 0, rbody.position.z) != lastPos
                && targetLastSeenTimer < timeout)
            {
                // This branch runs only while the drone has moved since the last step and the
                // timer is under timeout. With timeout 3, coasting ends after about three seconds
                // without a target.
                targetLastSeenTimer += Time.deltaTime;
                lastPos = new Vector3(rbody.position.x, 0, rbody.position.z);
                // When the strategy returns the current position, the drone stays put; lastPos
                // then matches on the next step, so this branch ends.
                if (movement.Move(rbody.position) != rbody.position) 
                {
                    rbody.MovePosition(movement.Move(rbody.position));
                }
            }
            else 
            {

                //Decerease acceleration over time
                if (acceleration > 0)
                {
                    // Decays at 1 per second, slower than the 1.5 per second rise.
                    acceleration -= Time.deltaTime;
                }
                // The slow-down tilt reuses the last rotationAxis, so the drone eases back from
                // its final lean.
                transform.rotation = Quaternion.AngleAxis(-20 * deAccelerationCurveValue, rotationAxis);

                droneAudioSource.Stop();
                //If target is null and last target existed, set target last seen position
                if (target != null)
                {
                    targetLastSeen = new Vector3(target.position.x, 0, target.position.z);
                }

                // With target cleared, the next sighting, even of the same transform, runs
                // FoundTarget again.
                target = null;
            }
        }
        //Stunned shake for a while then move to next waypoint
        else {
            if (stunShakeMultiplier > 0) 
            {
                stunShakeMultiplier -= Time.deltaTime;
            }

            // The shake curve runs from 0 to 1 over the first second, then stays near its value at
            // 1 until ShakeOfStun clears the stun at two seconds.
            var stunCurveValue = stunCurve.Variable.Evaluate(1 - stunShakeMultiplier);

            transform.rotation = Quaternion.identity;
            // Tilts about the axis StunDrone built from the stunning object's position, with the
            // opposite sign of the chase tilt.
            transform.rotation = Quaternion.AngleAxis(20 * stunCurveValue, rotationAxis);
        }

        // Blade speed is held between half and full base RPM: acceleration 0.2 with a base of 120
        // gives 0.5 × 120 = 60.
        rotationScript.RPM = sawbladeRPM * Mathf.Clamp(acceleration, 0.5f, 1f);
    }

    /// <summary>
    /// CancelInvoke drops any pending ShakeOfStun, so a repeated stun restarts the two-second stun
    /// instead of ending early.
    /// </summary>
    private void StunDrone(GameObject other) 
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HAZARD))
        {
            Debug.Log("Drone stunned by: " + other.name);
        }

        CancelInvoke();

        if (stunParticle != null) 
        {
            stunParticle.Play();
        }

        droneAudioSource.Stop();

        FMODUnity.RuntimeManager.PlayOneShot(stunSound, transform.position);

        stunned = true;
        rotationAxis = Vector3.Cross((other.transform.position - rbody.position).normalized, Vector3.up);
        stunShakeMultiplier = 1f;
        // Acceleration is reset, so after the stun the drone ramps up again from rest.
        acceleration = 0f;
        Invoke("ShakeOfStun", 2f);
    }

    /// <summary>
    /// Clears the stun; the next FixedUpdate resumes the chase or coasting branches.
    /// </summary>
    private void ShakeOfStun() {
        if (stunParticle != null)
        {
            stunParticle.Stop();
        }

        stunned = false;
    }

    private void FoundTarget() {
        targetLastSeenTimer = 0;
        if (lostTargetParticle != null) 
        {
            lostTargetParticle.Stop();
        }

        if (foundTargetParticle != null)
        {
            foundTargetParticle.Play();
        }

        FMODUnity.RuntimeManager.PlayOneShot(alertSound, transform.position);
    }

    /// <summary>
    /// Swaps the particle effects back to the lost-target state, the reverse of FoundTarget.
    /// </summary>
    private void LostTarget() 
    {
        if (foundTargetParticle != null) 
        {
            foundTargetParticle.Stop();
        }

        if (lostTargetParticle != null)
        {
            lostTargetParticle.Play();
        }
    }

    /// <summary>
    /// Each strategy draws its own editor gizmos relative to this transform.
    /// </summary>
    void OnDrawGizmos() 
    {
        targeting.Visual(transform);
		movement.Visual(transform);
    }

    /// <summary>
    /// Plays a one-shot at the drone's position when an event reference is set.
    /// </summary>
    private void PlayAudio(string fmodEventRef)
    {
        if (fmodEventRef != "")
        {
            FMODUnity.RuntimeManager.PlayOneShot(fmodEventRef, transform.position);
        }
    }
}
