using UnityEngine;

public class KrokogatorDummyBehaviour : MonoBehaviour
{
    public Players owner = Players.NONE;

    // State
    KrokogatorBehaviour.KrokogatorState krokogatorState;

    // Components
    Rigidbody rbody;

    // Body Parts
    [Header("Body Parts")]
    [SerializeField]
    KrokogatorLegStepper[] legs;
    [SerializeField]
    KrokogatorHead head;
    [SerializeField]
    KrokogatorTorso torso;
    [SerializeField]
    MotorShake shaker;

    // Movement
    Vector3 targetDirection;

    public KrokogatorHead Head { get { return head; } }
    public Vector3 TargetDirection { set { targetDirection = value; } }

    // Bite target
    Transform biteTargetTransform;
    Vector3 bitePositionOffset;
    Quaternion biteRotationOffset;
    [Header("Bite")]
    float latchOffset = 0.3f;

    // Jump
    [SerializeField]
    Transform jumpTransform;
    /// <summary>
    /// Only its y is ever written, so during a bite the jump transform sits at (0, hull height, 0).
    /// </summary>
    Vector3 currentJumpPosition;

    // Effects
    [SerializeField]
    ParticleSystem stunnedParticles;

    // Saving krokogator data
    BoxCollider boxCollider;
    int playerLayer;

    // Player tanks for hit detection
    [SerializeField]
    TankPropertiesList tanks;

    LayerMask tankLayerMask;

    [Header("Biting Krokogator Dummy")]
    [SerializeField]
    Transform bitingDummyTrans;
    [SerializeField]
    KrokogatorHead bitingDummyHead;

    // Particles
    [Header("Destruction")]
    [SerializeField]
    ParticleSystem destroyedParticle;
    bool useDestroyParticle = false;

    void Start()
    {
        SetReferences();
        InitRigidbody();

        playerLayer = LayerMask.NameToLayer("Player");
        tankLayerMask = new LayerMask();
        tankLayerMask = 1 << playerLayer;

        ToggleVisuals(true);
    }

    void SetReferences()
    {
        rbody = GetComponent<Rigidbody>();
        boxCollider = GetComponent<BoxCollider>();
    }

    void InitRigidbody()
    {
        // Lowers the centre of mass 0.1 below the object's origin.
        rbody.centerOfMass = new Vector3(0, -0.1f, 0);
    }
    public void SetBiteTarget(int targetPlayerID, Vector3 biteOffset)
    {
        // Must be called before the state becomes BITING_TARGET, because BiteTarget reads this
        // transform every LateUpdate. The integer is cast straight to Players and looked up in the
        // tank list.
        biteTargetTransform = tanks.GetTank((Players)targetPlayerID).Tank.TankHull;

        bitePositionOffset = biteOffset;
    }
    

    void LateUpdate()
    {
        if (krokogatorState == KrokogatorBehaviour.KrokogatorState.BITING_TARGET)
        {
            BiteTarget();
        }
    }

    void BiteTarget()
    {
        // The stored offset is in hull space, and rotating it by the hull's rotation keeps the
        // bite point fixed on the hull as it turns. The latch step is that direction at length 0.3
        // with its y removed: an offset of (0,0,2) on an unrotated hull gives a latch of
        // (0,0,0.3).
        Vector3 biteDirection = biteTargetTransform.rotation * bitePositionOffset;
        Vector3 latchDirection = biteDirection.normalized * latchOffset;
        latchDirection.y = 0;

        currentJumpPosition.y = biteTargetTransform.position.y;
        jumpTransform.localPosition = currentJumpPosition;

        bitingDummyTrans.position = biteTargetTransform.position + Vector3.up * 0.3f +
                                    biteDirection +
                                    latchDirection +
                                    jumpTransform.localPosition;
        // The model faces back toward the hull along the flattened latch direction, and its head
        // is turned toward the bite point.
        bitingDummyTrans.rotation = Quaternion.LookRotation(-latchDirection);

        bitingDummyHead.HeadLookAt(-biteDirection);
    }
    public void SetKrokogatorState(int newKrokogatorState)
    {
        KrokogatorBehaviour.KrokogatorState state = (KrokogatorBehaviour.KrokogatorState)newKrokogatorState;
        // A repeated state value is ignored, so entry steps such as starting the stun particles do
        // not restart.
        if (state != krokogatorState)
        {
            ChangeKrokogatorState(state);
        }
    }

    void ChangeKrokogatorState(KrokogatorBehaviour.KrokogatorState newKrokogatorState)
    {
        // Exit step for the state being left; only STUNNED has one.
        switch (krokogatorState)
        {
            case KrokogatorBehaviour.KrokogatorState.STUNNED:
                stunnedParticles.Stop();
                break;
            default:
                break;
        }

        // Toggle motor shaker
        if (newKrokogatorState == KrokogatorBehaviour.KrokogatorState.CHASING)
        {
            shaker.ToggleShake(true);
        }
        else
        {
            shaker.ToggleShake(false);
        }

        // Assigned between the two switches, so the first switch sees the old state and the second
        // sees the new one.
        krokogatorState = newKrokogatorState;

        switch (krokogatorState)
        {
            case KrokogatorBehaviour.KrokogatorState.IDLE:
                break;
            case KrokogatorBehaviour.KrokogatorState.SEARCHING:
                break;
            case KrokogatorBehaviour.KrokogatorState.CHASING:

                break;
            case KrokogatorBehaviour.KrokogatorState.LEAP:
                break;
            case KrokogatorBehaviour.KrokogatorState.BITING_TARGET:
                // The walking body is hidden and the biting model shown; LateUpdate then positions
                // the model every frame.
                ToggleVisuals(false);
                break;
            case KrokogatorBehaviour.KrokogatorState.STUNNED:
                stunnedParticles.Play();
                break;
            case KrokogatorBehaviour.KrokogatorState.TARGETLOST:
                break;
            case KrokogatorBehaviour.KrokogatorState.RECOVER_FROM_BITE:
                // Clearing the target and zeroing the jump transform undo the bite placement
                // before the walking body returns.
                biteTargetTransform = null;
                ToggleVisuals(true);
                jumpTransform.localPosition = Vector3.zero;
                break;
            default:
                break;
        }
    }

    void ToggleVisuals(bool value)
    {
        shaker.gameObject.SetActive(value);
        bitingDummyTrans.gameObject.SetActive(!value);
    }

    public void FixedUpdate()
    {
        // SEARCHING, CHASING, LEAP and TARGETLOST step the legs. BITING_TARGET and IDLE do nothing
        // here, because the bite pose is set in LateUpdate.
        switch (krokogatorState)
        {
            case KrokogatorBehaviour.KrokogatorState.IDLE:
                break;
            case KrokogatorBehaviour.KrokogatorState.SEARCHING:
                Move();
                break;
            case KrokogatorBehaviour.KrokogatorState.CHASING:
                Move();
                break;
            case KrokogatorBehaviour.KrokogatorState.LEAP:
                Move();
                break;
            case KrokogatorBehaviour.KrokogatorState.STUNNED:
                Stunned();
                break;
            case KrokogatorBehaviour.KrokogatorState.TARGETLOST:
                Move();
                break;
            case KrokogatorBehaviour.KrokogatorState.RECOVER_FROM_BITE:
                head.BobbleHead();
                break;
            default:
                break;
        }
    }

    void Move()
    {
        MoveLegs();
    }

    void MoveLegs()
    {
        foreach (var leg in legs)
        {
            leg.Move();
        }

        // During LEAP the legs keep stepping, but the head and torso hold their last pose.
        if (krokogatorState != KrokogatorBehaviour.KrokogatorState.LEAP)
        {
            head.HeadLookAt(targetDirection);
            torso.Rotate(targetDirection);
        }
    }

    void Stunned()
    {
        head.Stunned();
    }
    
    public void DestroyKrokogator()
    {
        // Make destroy particle independent of player
        destroyedParticle.transform.SetParent(null);
        destroyedParticle.gameObject.SetActive(true);
    }
}
