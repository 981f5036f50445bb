/*
 * A steerable super-weapon shot with two phases. StartAnticipation marks it active, stops it,
 * levels it on the ground and plays the anticipation particle, and Update then advances timer
 * while in the Active state. Once timer reaches anticipationDuration, IonBehaviour shakes the
 * screen every frame and, on its first pass, enables steering, sound, particles, the damage
 * collider and the post-process effect. CoolDown turns these off, raises OnShotDestroyed, waits
 * cooldownDuration and calls DestroyShot, which on the server destroys the attached Bolt entity.
 * Damage comes from the trigger collider and is never dealt on clients.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class SC_IonCannonBehaviour : ControllableShot
{
    enum IonCannonState { Active, CoolingDown }
    IonCannonState state;

    [SerializeField] TankPropertiesList tanks;

    [Header("Color & Particles")]
    [SerializeField] ColorChangeListener colorChanger;
    [SerializeField] ParticleSystem anticipationParticle;
    [SerializeField] ParticleSystem activeParticle;

    [Header("Ion Cannon Settings")]
    [SerializeField] float screenShakeStrength = 1f;

    [Header("Damage Collider")]
    [SerializeField] InteractableCollider damageCollider;

    [Header("Timing")]
    [SerializeField] float anticipationDuration = 1f;
    [SerializeField] float cooldownDuration = 2f;

    [Header("LayerMask for Raycasting")]
    [SerializeField] LayermaskVariable raycastMask;

    float arenaX = 26;
    float arenaZ = 17;

    bool active = false;

    public bool Active { get { return active; } }

    bool fetchInput = false;

    public bool UnderMyControl {
        get { return underMyControl; }
        set { underMyControl = value; }
    }

    bool underMyControl = false;

    [Header("Sound")]
    [SerializeField, EventRef]
    string impactSound = "";
    
    [SerializeField] SplatTexturePainter scorchmarkPainter;

    StudioEventEmitter audioSource;

    private void Update()
    {
        if (!active) return;

        switch (state)
        {
            case IonCannonState.Active:
                timer += Time.deltaTime;
                if (timer >= maxDuration)
                    StartCoroutine(CoolDown(true));

                IonBehaviour();
                break;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The damage collider stays off through anticipation and is switched on in
        // ActivateIonCannon.
        damageCollider.ToggleCollider(false);
    }

    public override void Initialize()
    {
        base.Initialize();
        audioSource = GetComponent<StudioEventEmitter>();
        damageCollider.OnTriggerStayEvent += SolveInteraction;
    }

    void OnDestroy()
    {
        damageCollider.OnTriggerStayEvent -= SolveInteraction;
    }

    void SolveInteraction(InteractableCollider ic, Collider other)
    {
        // This is called for each OnTriggerStayEvent, so a target inside the collider takes damage
        // repeatedly, applied at its own position.
        DealDamage(other.transform.position);
    }

    public void Activate()
    {
        // TankOwner is resolved from the owner id here, so InitParticleColor can color nothing
        // until Activate has run.
        TankOwner = tanks.GetTank(owner);
        InitParticleColor();
    }

    public void Deactivate()
    {
        SuperWeaponPPPEffect.EndEffect(this);
        if (BoltNetwork.IsServer)
        {
            if (GetComponent<BoltEntity>().IsAttached)
            {
                BoltNetwork.Destroy(gameObject);
            }
        }
    }

    void DeactivateteLaserControl(Actor actor)
    {
        Deactivate();
    }

    void InitParticleColor()
    {
        if (colorChanger != null && TankOwner != null)
        {
            colorChanger.Initialize(TankOwner);
        }
    }

    public override void UpdateControllableShot()
    {
        if (!fetchInput)
            return; // dont't move the control shot, until player's controlled shot behavior kicks in

        // Steering runs at half of speed: step = speed / 2 * fixedDeltaTime. The step is also the
        // ray length, so only obstacles within one step are seen.
        float velocity = speed / 2 * Time.fixedDeltaTime;
        Ray ray = new Ray(rbody.position, rightJoystick);

        if (Physics.Raycast(ray, out RaycastHit hit, velocity, raycastMask.Variable))
        {
            // More than 0.2 from the obstacle, the shot closes in on it. Within 0.2, it slides
            // sideways along the horizontal perpendicular to the hit, on whichever side stays
            // inside the arena, and stays put if neither side does.
            if (Vector3.Distance(rbody.position, hit.point) > 0.2f)
            {
                rbody.position = Vector3.MoveTowards(rbody.position, hit.point, speed / 2 * Time.fixedDeltaTime);
            }
            else
            {
                Vector3 neighbourhood = Vector3.Cross((rbody.position - hit.point).normalized, Vector3.up);
                if (PositionInsideArena(rbody.position + neighbourhood))
                {
                    rbody.position = Vector3.MoveTowards(rbody.position, hit.point + neighbourhood, speed / 2 * Time.fixedDeltaTime);
                }
                else if (PositionInsideArena(rbody.position - neighbourhood))
                {
                    rbody.position = Vector3.MoveTowards(rbody.position, hit.point - neighbourhood, speed / 2 * Time.fixedDeltaTime);
                }
            }
        }
        else
        {
            // With no obstacle, the target is one joystick length ahead and the move is capped at
            // the step, so a short deflection moves the shot less. This path does not check the
            // arena ellipse.
            rbody.position = Vector3.MoveTowards(rbody.position, rbody.position + rightJoystick, speed / 2 * Time.fixedDeltaTime);
        }
            
    }

    bool PositionInsideArena(Vector3 pos)
    {
        // This is an ellipse test with semi-axes 26 on x and 17 on z. For example, (13, 0, 10)
        // gives 0.25 + 0.35 = 0.60, which is inside, while (26, 0, 1) gives just over 1, which is
        // outside.
        return Mathf.Abs(Mathf.Pow(pos.x, 2) / Mathf.Pow(arenaX, 2)) + Mathf.Abs(Mathf.Pow(pos.z, 2) / Mathf.Pow(arenaZ, 2)) <= 1;
    }
    
    public System.Action OnAnticipationStarted;
    public void StartAnticipation()
    {
        active = true;
        OnAnticipationStarted?.Invoke();

        rbody.velocity = Vector3.zero;
        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
        transform.rotation = Quaternion.identity;
        anticipationParticle.Play();

        state = IonCannonState.Active;
    }

    void ActivateIonCannon()
    {
        ActivateControlledShot();

        RuntimeManager.PlayOneShot(impactSound,transform.position);
        scorchmarkPainter.SetActive(true);
        if (audioSource != null && !audioSource.IsPlaying())
        {
            audioSource.Play();
        }

        if (!activeParticle.isPlaying)
        {
            activeParticle.Play();
        }
        damageCollider.ToggleCollider(true);
        
        // The effect runs for the time after anticipation: for example, maxDuration 6 and
        // anticipationDuration 1 give 5 seconds.
        SuperWeaponPPPEffect.InitializeEffect(SuperWeaponPPPEffect.EffectType.IonCannon, this, maxDuration - anticipationDuration);
    }

    void IonBehaviour()
    {
        if (timer >= anticipationDuration)
        {
            ScreenShaker.AddTrauma(screenShakeStrength);

            if (!fetchInput)
            {
                fetchInput = true;
                ActivateIonCannon();
            }


            // CoolDown switches state to CoolingDown before its first yield, so from the next
            // frame Update stops calling this method.
            if (timer >= maxDuration - 1)
                StartCoroutine(CoolDown(true));
        }
    }

    IEnumerator CoolDown(bool destroyAfterCooldown=false)
    {
        state = IonCannonState.CoolingDown;
        scorchmarkPainter.SetActive(false);
        activeParticle.Stop();
        audioSource.Stop();
        damageCollider.ToggleCollider(false);
        OnShotDestroyed?.Invoke(this);
        yield return new WaitForSeconds(cooldownDuration);
        if (destroyAfterCooldown)
        {
            DestroyShot(transform.position);
        }
    }

    protected override void DealDamage(Vector3 hitPoint)
    {
        if (BoltNetwork.IsClient) return;
        base.DealDamage(hitPoint);
    }

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        if (BoltNetwork.IsClient) return;
        
        // Only an attached entity is destroyed. Before that, colorChanger.Terminate is called for
        // the owner's tank if it still exists.
        if (GetComponent<BoltEntity>().IsAttached)
        {
            if (tanks.GetTank(owner) != null)
                colorChanger.Terminate(tanks.GetTank(owner));
            
            BoltNetwork.Destroy(gameObject);
        }

    }
}
