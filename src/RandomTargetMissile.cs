/*
 * Drives a pooled homing missile. When activated it first flies ballistically under gravity for a
 * set time, then fires its boosters and steers toward a captured hit point, with speed and turn
 * rate growing every physics step. ActivateMissile starts the MissileControl coroutine. That
 * coroutine picks a target (a random living tank if none was set), places the ground marker,
 * waits, and then sets isTargeting. FixedUpdate reads that flag on every physics step to choose
 * between aligning with velocity and homing. DestroyShot detaches the trail so it can fade, stops
 * the effects and restores the tuning values saved in Initialize before handing off to the base
 * shot.
 */
using Bolt;
using FMODUnity;
using UnityEngine;

public class RandomTargetMissile : BaseShot {
    [Header("Audio")]
    [SerializeField]
    [EventRef]
    private string burstSound;
    [Header("Target Marker")]
    [SerializeField]
    private bool useTargetMarker;

    [SerializeField]
    private ParticleSystemPlayer targetMarker;

    /// <summary>
    /// Spawned from targetMarker on the first launch that uses a marker, moved and replayed on
    /// later launches, and destroyed along with the missile.
    /// </summary>
    private ParticleSystemPlayer activeMarker;

    [Header("Target")]
    [SerializeField]
    private Transform target;
    /// <summary>
    /// Set from the target in MissileControl. When the marker is used, it is also refreshed every
    /// physics step until homing starts, and after that it stays fixed.
    /// </summary>
    [SerializeField]
    private Vector3 hitPoint;

    [SerializeField]
    private TankPropertiesList targets;
    /// <summary>
    /// Indexes the temporary copy built by GetTarget, not the targets list itself.
    /// </summary>
    private int currentTarget;

    [Header("Time before targeting")]
    [SerializeField]
    private float duration;

    [Header("Rotation")]
    [SerializeField]
    private float rotationSpeed;
    /// <summary>
    /// Inspector values saved in Initialize, so ResetMissile can undo the per-step increases made
    /// while homing.
    /// </summary>
    private float originRotSpeed;
    [SerializeField]
    private float rotationIncrease;

    [Header("Speed")]
    [SerializeField]
    private float startSpeed;
    [SerializeField]
    private float targetSpeed;
    private float originSpeed;
    [SerializeField]
    private float speedIncrease;

    /// <summary>
    /// False during the gravity phase and true once MissileControl has fired the boosters.
    /// MissileBehaviour uses it to pick its branch.
    /// </summary>
    private bool isTargeting;

    private ParticleSystem trail;
    private ParticleSystem boosters;
    private ParticleSystem burst;

    public override void Initialize() {
        // The trail is found by name, but boosters and burst are found by child index 2 and 3, so
        // the prefab's child order must match.
        trail = transform.Find("LaunchTrail").GetComponent<ParticleSystem>();
        boosters = transform.GetChild(2).GetComponent<ParticleSystem>();
        burst = transform.GetChild(3).GetComponent<ParticleSystem>();

        originRotSpeed = rotationSpeed;
        originSpeed = targetSpeed;

        base.Initialize();
    }

    private void OnDestroy() {
        if (activeMarker != null)
            Destroy(activeMarker.gameObject);
        if (trail != null)
            Destroy(trail.gameObject);
    }

    /// <summary>
    /// Initializes on first use, so a pooled missile can be launched without a separate Initialize
    /// call.
    /// </summary>
    public void ActivateMissile() {
        if (!initialized)
            Initialize();

        if (!trail.gameObject.activeInHierarchy)
            trail.gameObject.SetActive(true);

        // Reattaches the trail, which DestroyShot moved to the parent at the end of the previous
        // flight.
        trail.transform.parent = transform;
        trail.transform.localPosition = vector_zero;
        trail.Play();
        
        boosters.gameObject.SetActive(false);
        burst.gameObject.SetActive(false);

        rbody.velocity = transform.forward * startSpeed;

        StartCoroutine(MissileControl());
    }

    public void SetTarget(Transform newTarget) {
        target = newTarget;
    }

    /// <summary>
    /// Copies the target list and draws random indices, removing dead tanks from the copy until a
    /// living one is found. Returns null when the list is empty or every tank is dead. Example:
    /// with three tanks, if the first draw is dead it is removed and the next draw picks from the
    /// remaining two.
    /// </summary>
    public Transform GetTarget() {
        // This local shadows the target field, so the method only returns a choice. SetTarget or
        // MissileControl is what stores it.
        Transform target = null;

        var tempTargets = new System.Collections.Generic.List<TankPropertiesContent>(targets.Variable);
        while(tempTargets.Count > 0) {
            currentTarget = Random.Range(0, tempTargets.Count);

            if (tempTargets[currentTarget].Tank.IsActorDead() == false)
            {
                target = tempTargets[currentTarget].Tank.transform;
                break;
            }
            else
            {
                tempTargets.RemoveAt(currentTarget);
                if (tempTargets.Count == 0)     // avoid looping issue of all tanks are dead
                    break;
            }
        }

        return target;
    }

    private void FixedUpdate() {
        RaycastCollision(ShotCollisionMethod.LINECAST);
        MissileBehaviour();

        // Moves the target marker to match the target
        if(target != null && !isTargeting && useTargetMarker) {
            // Because hitPoint stops updating once isTargeting is set, homing aims at the target's
            // position from the last step before the boosters fired.
            hitPoint = target.position;
            activeMarker.transform.position = hitPoint;
        }
    }

    private void MissileBehaviour() {
        if (isTargeting) {
            // Speed and turn rate compound. Each step adds speedIncrease to targetSpeed, so with
            // speedIncrease 0.5 the step velocities run base+0.5, base+1.0, base+1.5 until
            // ResetMissile.
            rbody.velocity = transform.forward * (targetSpeed + speedIncrease);

            Quaternion lookrot = Quaternion.LookRotation(hitPoint - transform.position);
            // Quaternion.Lerp clamps its factor, so once fixedDeltaTime × rotationSpeed reaches 1
            // the missile snaps straight at the hit point.
            transform.rotation = Quaternion.Lerp(transform.rotation, lookrot, Time.fixedDeltaTime * rotationSpeed);

            targetSpeed += speedIncrease;
            rotationSpeed += rotationIncrease;
        }
        else {
            // During the gravity phase the nose follows the velocity, so the missile visibly arcs.
            transform.rotation = Quaternion.LookRotation(rbody.velocity);
        }
    }

    public override void DestroyShot(Vector3 pointOfDestruction) {
        // Moving the trail to the missile's parent lets it keep fading after the missile itself is
        // hidden.
        trail.transform.parent = transform.parent;
        trail.Stop();

        boosters.Stop();
        burst.Stop();
        if (activeMarker != null)
            activeMarker.Stop();

        // The reset runs before the base call so a reused missile starts with its original speeds
        // and no target.
        ResetMissile();
        base.DestroyShot(pointOfDestruction);
    }

    private System.Collections.IEnumerator MissileControl() {
        if (target == null)
            target = GetTarget();

        hitPoint = target.position;

        // sets up the marker to target the hitpoint
        if (useTargetMarker && targetMarker != null && activeMarker == null)
        {
            // The marker is placed on the ground plane at height 0.1 under the hit point, with no
            // rotation.
            activeMarker = Instantiate<ParticleSystemPlayer>(targetMarker, new Vector3(hitPoint.x, 0.1f, hitPoint.z), Quaternion.Euler(0, 0, 0));
        }
        else if (activeMarker != null)
        {
            activeMarker.transform.position = new Vector3(hitPoint.x, 0.1f, hitPoint.z);
        }
        if (activeMarker != null)
            activeMarker.Play();
        

        isTargeting = false;

        // Gravity is on only for duration seconds to produce the arc. It is turned off before
        // homing so the set velocity alone moves the missile.
        rbody.useGravity = true;
        yield return new WaitForSeconds(duration);
        rbody.useGravity = false;

        // Homing starts from the speed the missile has after falling, not from the inspector
        // value.
        targetSpeed = rbody.velocity.magnitude;

        boosters.gameObject.SetActive(true);
        boosters.Play();

        burst.gameObject.SetActive(true);
        burst.Play();
        PlayAudio(burstSound);

        isTargeting = true;
    }

    private void DeactivateMissile() {
        rbody.velocity = Vector3.zero;
        ResetMissile();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clearing target makes the next launch call GetTarget unless SetTarget is called first.
    /// </summary>
    private void ResetMissile() {
        rotationSpeed = originRotSpeed;
        targetSpeed = originSpeed;
        target = null;
    }

    private void PlayAudio(string clip) {
        RuntimeManager.PlayOneShot(clip, transform.position);
    }
}
