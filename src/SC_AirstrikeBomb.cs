/*
 * A falling bomb whose downward acceleration grows every physics step, with a warning marker on
 * the ground below its drop point. OnEnable initializes the bomb once, then resets the marker and
 * the gravity. OnDisable stops the marker, clears velocity and terminates the shot info. Collision
 * is a linecast run in Update, but only after a physics step has set the inherited fixedUpdate
 * flag.
 */
using UnityEngine;

public class SC_AirstrikeBomb : BaseShot
{
    Vector3 individualGravity;

    [SerializeField] ParticleSystemPlayer warningTargetPrefab;
    ParticleSystemPlayer warningTarget;

    public override void Initialize()
    {
        base.Initialize();

        if(warningTargetPrefab != null && warningTarget == null)
        {
            // The marker is parented to the bomb's parent rather than the bomb, so it stays on the
            // ground while the bomb falls. It is created once and reused.
            warningTarget = Instantiate(warningTargetPrefab, new Vector3(transform.position.x, 0.14f, transform.position.z), Quaternion.identity, transform.parent);
            warningTarget.Stop();
        }

        rbody.maxAngularVelocity = Mathf.Infinity;
    }

    protected override void OnEnable()
    {
        if (!initialized)
            Initialize();

        InitTargetMarker();
        individualGravity = -9.81f * vector_up;
        rbody.useGravity = true;

        StorePosition();

    }

    void InitTargetMarker()
    {
        if(warningTarget!=null)
        {
            warningTarget.transform.position = new Vector3(transform.position.x, 0.14f, transform.position.z);
            if (!warningTarget.gameObject.activeInHierarchy)
                warningTarget.gameObject.SetActive(true);
            warningTarget.Restart();
        }
    }

    protected override void OnDisable()
    {
        ResetRigidbodyVelocity();
        TerminateShotInfo();

        if (warningTarget != null)
        {
            warningTarget.Stop();
        }
    }

    void FixedUpdate()
    {
        if (!fixedUpdate) fixedUpdate = true;

        rbody.AddForce(individualGravity, ForceMode.Acceleration);
        // This acts on top of the rigidbody's built-in gravity. Growing 10% per step gives about
        // 2.59 times the starting value after 10 steps.
        individualGravity *= 1.1f;
    }

    void Update()
    {
        if (fixedUpdate)
        {
            fixedUpdate = false;
            RaycastCollision(ShotCollisionMethod.LINECAST);
        }
        
        UpdateLifeTimer();
    }
    
}
