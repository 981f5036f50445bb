/*
 * Runs one tank actor's movement, aiming, health and respawn cycle. Input arrives through
 * SetMovementVariables and is only stored. UpdateTankBehaviour then steps the state machine, eases
 * speed and direction, and moves the rigidbody kinematically with MovePosition. A detached visual
 * parent is copied onto the rigidbody's position. Damage passes through the damage strategy into
 * ChangeHealth, and death goes through DestroyActor. Respawning chains BaseResetTank, ResetTank,
 * InvokedRespawn and MakeVulnerable through Unity's Invoke timers. InitializeTankProperties must
 * run before Initialize, and Initialize before any update, because both read tankProperties and
 * the cached components.
 */
using System;
using UnityEngine;

/// <summary>
/// Tank actor whose per-step easing uses Time.fixedDeltaTime, so every rate below assumes one
/// UpdateTankBehaviour call per physics step.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(TankProperties))]
public class TankBehaviour : Actor
{
    /// <summary>
    /// GetTankState switches IDLE and MOVING by movement magnitude. ChangeHealth sets DAMAGED, and
    /// UpdateInvincibilityTimer or MakeVulnerable clear it. DestroyActor sets DESTROYED.
    /// BaseResetTank sets RESPAWNING, which lasts until MakeVulnerable.
    /// </summary>
    public enum TankState { IDLE, MOVING, DAMAGED, DESTROYED, RESPAWNING }
    /// <summary>
    /// Move flips this whenever the stick points against the last stick direction, so the hull can
    /// back up instead of turning around.
    /// </summary>
    public enum DriveDirection {FORWARD, BACKWARD}
    /// <summary>
    /// Only read by BaseResetTank, where SLIPPERY turns the slippery toggle on.
    /// </summary>
    public enum DrivingStyle {NORMAL, SLIPPERY}

    /// <summary>
    /// Snapshot returned by GetTankData; SetTankData applies only its position.
    /// </summary>
    public class TankData
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public bool alive;

        public TankData(Vector3 position, Quaternion rotation, Vector3 velocity, bool alive)
        {
            this.position = position;
            this.rotation = rotation;
            this.velocity = velocity;
            this.alive = alive;
        }
    }
    
    private TankState tankState;
    private DriveDirection driveDirection;

    private Rigidbody rbody;
    
    #region Movement variables

    [SerializeField]
    private float gravity = -22f;
    
    [Header("Movement")]
    [SerializeField]
    private float moveSpeed = 10;
    /// <summary>
    /// 1 means full speed and 0 means stopped; Stun lowers it and UpdateStunMultiplier eases it
    /// back to 1.
    /// </summary>
    private float stunMultiplier = 1;
    [SerializeField]
    private float acceleration = 1;
    [SerializeField]
    private float turnSpeed = 20;

    /// <summary>
    /// Kept in 0..1 by SetTurnSpeedMultiplier and applied only to the barrel.
    /// </summary>
    float turnSpeedMultiplier = 1;
    
    [Header("Damage")]
    [SerializeField]
    private float hitForceStrength = 1;
    
    /// <summary>
    /// Extra displacement per step added on top of currentVelocity in Drive. AddForce accumulates
    /// or replaces it, and it decays while useGravity is on.
    /// </summary>
    private Vector3 addedForce = Vector3.zero;
    
    /// <summary>
    /// Inspector speed captured in Initialize; used as the reset value and as the threshold for the
    /// super-speed audio flag.
    /// </summary>
    float originalMoveSpeed;
    
    /// <summary>
    /// moveSpeed times movement magnitude times stun multiplier, as computed in Drive.
    /// </summary>
    float currentSpeed;
    
    /// <summary>
    /// Eases between -1 and 1 toward moveDirectionTarget; its sign chooses forward or backward
    /// travel along the hull's forward vector.
    /// </summary>
    float moveDirection;
    float moveDirectionTarget;
    /// <summary>
    /// Stick magnitudes at or below this count as no input for steering, direction flips and the
    /// IDLE/MOVING switch.
    /// </summary>
    float steeringDeadZone = .2f;
    
    Vector3 leftJoyInput;
    /// <summary>
    /// Last stick input above the dead zone; a negative dot product with the current input triggers
    /// a drive-direction flip.
    /// </summary>
    Vector3 lastLeftJoyInput;
    float currentMovementMagnitude;
    float targetMovementMagnitude;
    
    /// <summary>
    /// Rigidbody position before the latest MovePosition, reported by GetTankData for local or
    /// server tanks.
    /// </summary>
    Vector3 lastPosition;
    /// <summary>
    /// Hull look target: the stick direction, negated when driving backward so the hull faces away
    /// from the stick.
    /// </summary>
    Vector3 botRotationTarget;
    Vector3 rightJoyInput;
    
    /// <summary>
    /// Velocity blend rate in Drive. Slippery mode pins it at slipperyAmount (4), and normal mode
    /// eases it to 35. At a 0.02 fixed step, 35 closes 70% of the velocity gap per step, while 4
    /// closes only 8%.
    /// </summary>
    float slipperyLerper = 20;
    public float SlipperyLerper
    {
        get => slipperyLerper;
        set => slipperyLerper = value;
    }
    
    float slipperyAmount = 4;
    
    
    /// <summary>
    /// Applied only in slippery mode, raising top speed by 10% there.
    /// </summary>
    float speedMultiplier = 1.1f;
    
    float slipperyLerpSpeed = 1;
    
    [SerializeField]
    Triggerable slipperyToggle;

    public Triggerable SlipperyTriggerable
    {
        get => slipperyToggle;
    }
    
    /// <summary>
    /// Remembers that Super_Speed was set to 1, so the reset to 0 is sent once when speed drops
    /// back.
    /// </summary>
    bool superSpeed;

    [SerializeField]
    private float tankVisualLerpSpeed = 20;

    /// <summary>
    /// Displacement per physics step (already multiplied by fixedDeltaTime), not units per second;
    /// totalVelocity adds addedForce to it.
    /// </summary>
    public Vector3 currentVelocity { get; set; }
    public Vector3 totalVelocity { get; set; }
    
    #endregion
    
    #region Visuals
    
    [Header("Visuals")]
    [SerializeField]
    private Transform tankVisualParent;
    [SerializeField]
    private Transform visualBot, visualTop, turretMiddle;
    
    //Variable to determine if a smooth correction is needed or not for the tankVisualParent, a bool is used to prevent Vector3.Distance from being checked every frame
    bool applySmoothCorrection;
    
    FMODUnity.StudioEventEmitter hullAudioSource;
    FMODUnity.StudioEventEmitter turretAudioSource;

    #endregion
    
    #region Spawning

    [Header("Spawning")]

    [SerializeField]
    SpawnIndicator spawnIndicator;
    SpawnLocations.SpawnInformation spawnPoint;

    /// <summary>
    /// True when the last FindSpawnPoint found a spawn point; otherwise BaseResetTank falls back to
    /// startPosition.
    /// </summary>
    bool spawnPointExternallySet;

    /// <summary>
    /// Position at initialization, used as the fallback respawn position with identity rotation.
    /// </summary>
    Vector3 startPosition;

    #endregion
    
    #region Explosion

    [Header("Explosion")]
    
    [SerializeField]
    GameObject deathExplosion;
    /// <summary>
    /// Single instance reused for every death; DestroyActor moves it and toggles it off and on.
    /// </summary>
    GameObject deathExplosionInstance;

    #endregion
    
    #region Special abilities

    /// <summary>
    /// Created by InitializeTankProperties; Initialize and every update dereference it.
    /// </summary>
    TankPropertiesContent tankProperties;

    [SerializeField]
    TankJumping tankJumping;

    public Action OnNotMoving;
    public Action OnMoving;
    public Action OnBaseResetTank;
    public Action OnResetTank;
    public Action OnRespawnStart;
    public Action OnRespawnFinished;
    public Action OnDespawn;
    public Action OnHonk;
    public Action<TankBehaviour> OnTankDeath;
    #endregion
    
    public float Acceleration
    {
        get => acceleration;
        set => acceleration = value;
    }

    public Vector3 AddedForce
    {
        get => addedForce;
        set => addedForce = value;
    }

    public Vector3 BarrelDirection => visualTop.forward;

    public Vector3 BotRotationTarget
    {
        get => botRotationTarget; 
        set => botRotationTarget = value; 
    }
    
    public TankState CurrentTankState
    {
        get => tankState;
    }

    public DriveDirection DriveDirectionEnum
    {
        get => driveDirection;
        set => driveDirection = value;
    }
    
    public float HonkTimer => honkTimer;

    public bool InstantBarrelRotation
    {
        get => instantBarrelRotation;
        set => instantBarrelRotation = value;
    }

    public Vector3 LastLeftJoy
    {
        get => lastLeftJoyInput;
        set => lastLeftJoyInput = value;
    }
    
    /// <summary>
    /// Returns the direction the bot is moving in, may be different from forward vector
    /// </summary>
    public Vector3 MoveDirectionVector => visualBot.forward * moveDirection;

    public float MoveDirection
    {
        get => moveDirection;
        set => moveDirection = value;
    }
    
    public float MoveSpeed
    {
        get => moveSpeed;
        set => moveSpeed = value;
    }
    
    /// <summary>
    /// The actual current speed value (currentSpeed), not a 0..1 factor.
    /// </summary>
    public float MovementMultiplier => currentSpeed;
    
    public float MovementMagnitude
    {
        get => currentMovementMagnitude;
        set => currentMovementMagnitude = value;
    }
    
    public float TargetMovementSpeed => tankProperties.TargetMovementSpeed;

    public TankPropertiesContent TankProperties
    {
        get => tankProperties;
        set => tankProperties = value;
    }

    public Transform TankVisualParent => tankVisualParent;
    
    public Transform TankHull => visualBot;
    
    public Transform TankTurret => visualTop;

    public Transform TankTurretMiddle => turretMiddle;

    public bool SpawnPointExternallySet
    {
        get => this.spawnPointExternallySet;
    }
    
    public float StunMultiplier
    {
        get => stunMultiplier;
        set => stunMultiplier = value;
    }

    public TankJumping TankJumping
    {
        get => this.tankJumping;
    }

    /// <summary>
    /// Needs maxHealth, moveSpeed and player already set; call it before Initialize, which reads
    /// TargetMovementSpeed.
    /// </summary>
    public void InitializeTankProperties(string colorKey)
    {
        tankProperties = GetComponent<TankProperties>().CreateDefaultTankProperties(this, player, colorKey);
        tankProperties.Health = maxHealth;
        tankProperties.InitialSpeed = moveSpeed;
        tankProperties.TargetMovementSpeed = moveSpeed;
        tankProperties.Tank = this;
        tankProperties.TankInput = GetComponent<TankInput>();
    }

    public void SetSpawningOrder(int order)
    {
        spawningOrder = order;
    }

    /// <summary>
    /// Caches the audio emitters, installs the default damage strategy before base initialization,
    /// then resets speed targets and picks a spawn point. It spawns the hidden explosion and
    /// detaches the visual parent last before signalling OnInitializeDone.
    /// </summary>
    public override void Initialize()
    {
        honkAudioSource = GetComponent<FMODUnity.StudioEventEmitter>();
        hullAudioSource = visualBot.GetComponent<FMODUnity.StudioEventEmitter>();
        turretAudioSource = visualTop.GetComponent<FMODUnity.StudioEventEmitter>();

        SetDamageStrategy(new TankDamageStrategy_Default());
        base.Initialize();
        
        tankState = TankState.IDLE;

        //Get notified of max health changes to adapt tank accordingly
        SO_maxHealth.OnVariableUpdated += UpdateMaxHealth;

        //Quick fix to NPCs not having used to derive the TankInput from
        if (slipperyToggle == null)
        {
            slipperyToggle = GetComponent<Triggerable>();
        }
        
        originalMoveSpeed = this.moveSpeed;
        // Aligns the target with the inspector speed so UpdateMoveSpeed does not ease moveSpeed
        // elsewhere.
        tankProperties.TargetMovementSpeed = originalMoveSpeed;

        moveDirectionTarget = moveDirection;
        
        rbody = GetComponent<Rigidbody>();

        // Seeds the reversal check from the hull's facing, so a first stick input opposite the
        // hull already drives backward.
        lastLeftJoyInput = visualBot.forward;

        FindSpawnPoint();

        startPosition = transform.position;

        // Parented beside the tank rather than under it, so deactivating the tank on death does
        // not hide the explosion.
        deathExplosionInstance = Instantiate(deathExplosion, transform.parent);
        deathExplosionInstance.GetComponent<ColorChangeListener>().Initialize(tankProperties);
        deathExplosionInstance.SetActive(false);
        
        spawnIndicator.Initialize(tankProperties);
        
        tankVisualParent.SetParent(transform.parent);
        this.OnInitializeDone?.Invoke();
    }
    
    public Action<TankBehaviour> OnDestroyed;
    public Action<TankHealthChangeEvent> OnTankHealthChange;
    public Action OnInitializeDone;

    [SerializeField]
    private bool useGravity;

    private bool instantBarrelRotation;
    
    #region Honk
    
    [Header("Honk")]
    [SerializeField]
    ParticleSystem honkParticles;
    [SerializeField, FMODUnity.EventRef]
    string honkSnd;
    
    [SerializeField]
    float honkForce = 20f;
    float honkTimer = 0;
    FMODUnity.StudioEventEmitter honkAudioSource;

    /// <summary>
    /// honkTimer is the cooldown and forced skips it, but an EMOTE jump state still blocks the
    /// honk.
    /// </summary>
    public void Honk(bool forced = false)
    {
        if (this.honkTimer > 0 && !forced) { return; }
        if (this.tankJumping.CurrentBehaviour == TankJumping.BehaviourState.EMOTE) { return; }
        FMODUnity.RuntimeManager.PlayOneShot(honkSnd, transform.position);
        // Cooldown equals the jump component's honk duration; UpdateHonkTimer counts it down to 0.
        this.honkTimer = this.tankJumping.HonkDuration;
        if (this.tankJumping != null) { this.tankJumping.Honk(); }
        if (this.OnHonk != null) { this.OnHonk.Invoke(); }
        Tanknarok.Stats.Stats_Tank.OnHonk(Player);
        this.honkParticles.Play();
    }

    #endregion
    
    private TankDamageStrategy damageStrategy;
    public Action<Damage> OnDamageTaken;
    
    public void SetDamageStrategy(TankDamageStrategy damageStrategy)
    {
        this.damageStrategy = damageStrategy;
        this.damageStrategy.Initialize(this);
    }
    
    /// <summary>
    /// Keeps a full-health tank full and clamps overflow. At 3/3 with a new max of 5, health
    /// becomes 5. At 2/3 it stays 2. At 4/5 with a new max of 3, it becomes 3.
    /// </summary>
    protected void UpdateMaxHealth(int i)
    {
        bool tankIsAtFullHealth = (health == maxHealth) ? true : false;
        maxHealth = i;
        if (health > maxHealth || tankIsAtFullHealth)
        {
            health = maxHealth;
            tankProperties.Health = maxHealth;
        }
    }

    private void OnDestroy()
    {
        // These objects live outside the tank's hierarchy, so they would survive it unless
        // destroyed here.
        Destroy(tankVisualParent.gameObject);
        Destroy(spawnIndicator.gameObject);
        Destroy(deathExplosionInstance.gameObject);
        OnDestroyed?.Invoke(this);

        //Stop all audio sources to prevent ghosting
        StopAllAudio();
        
        SO_maxHealth.OnVariableUpdated -= UpdateMaxHealth;
    }

    private void StopAllAudio()
    {
        hullAudioSource.Stop();
        turretAudioSource.Stop();
        honkAudioSource.Stop();
    }

    /// <summary>
    /// The detached visual parent is not a child, so it has to be hidden by hand when the tank is
    /// disabled.
    /// </summary>
    private void OnDisable()
    {
        tankVisualParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// stun is in percentage points. Stun(30) from 1 gives 0.7, and Stun(150) clamps at 0.
    /// </summary>
    public void Stun(float stun)
    {
        float stunPercentage = stun / 100;
        stunMultiplier -= stunPercentage;
        stunMultiplier = Mathf.Max(0, stunMultiplier);
    }

    public void ResetStun()
    {
        stunMultiplier = 1;
    }

    /// <summary>
    /// Acceleration accumulates into addedForce and Impulse replaces it; Force and VelocityChange
    /// leave it unchanged.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode forceMode = ForceMode.Acceleration)
    {
        switch (forceMode)
        {
            case ForceMode.Acceleration:
                addedForce += force;
                break;
            case ForceMode.Force:
                break;
            case ForceMode.Impulse:
                addedForce = force;
                break;
            case ForceMode.VelocityChange:
                break;
        }
    }

    public void ResetCurrentVelocity()
    {
        currentVelocity = Vector3.zero;
    }

    public void SetInvincibilityTimer(float time)
    {
        this.invincibilityFramesTimer = time;
    }

    /// <summary>
    /// Counts down in frame time. A DAMAGED tank returns to IDLE only on a call after the timer has
    /// gone below zero.
    /// </summary>
    void UpdateInvincibilityTimer()
    {
        if (this.invincibilityFramesTimer > 0)
        {
            this.invincibilityFramesTimer -= Time.deltaTime;
        }
        else if (invincibilityFramesTimer < 0 && tankState == TankState.DAMAGED)
        {
            tankState = TankState.IDLE;
        }
    }

    /// <summary>
    /// Uses Time.deltaTime, so it is driven separately from the fixed-step UpdateTankBehaviour.
    /// </summary>
    public void UpdateTimers()
    {
        UpdateInvincibilityTimer();
        UpdateHonkTimer();
    }

    /// <summary>
    /// Closes 5×fixedDeltaTime of the gap each step, which is 10% at a 0.02 step, so speed pickups
    /// ramp in.
    /// </summary>
    void UpdateMoveSpeed()
    {
        if (moveSpeed != tankProperties.TargetMovementSpeed)
        {
            this.moveSpeed = Mathf.Lerp(moveSpeed, tankProperties.TargetMovementSpeed, Time.fixedDeltaTime * 5);
        }
    }
    
    /// <summary>
    /// Recovers 2×fixedDeltaTime of the gap per step: from 0.7 at a 0.02 step, the next value is
    /// 0.712.
    /// </summary>
    void UpdateStunMultiplier()
    {
        if (stunMultiplier != 1)
        {
            stunMultiplier = Mathf.Lerp(stunMultiplier, 1, Time.fixedDeltaTime * 2);
        }
    }
    
    /// <summary>
    /// Eases the applied magnitude toward the stick magnitude. It then runs the hull engine sound
    /// above 0.1 while the visuals are active and stops it otherwise.
    /// </summary>
    void UpdateMovementMagnitude()
    {
        currentMovementMagnitude = Mathf.Lerp(currentMovementMagnitude, targetMovementMagnitude, Time.fixedDeltaTime * acceleration);

        if (hullAudioSource != null)
        {
            if (currentMovementMagnitude >= .1f && tankVisualParent.gameObject.activeInHierarchy)
            {
                if (!hullAudioSource.IsPlaying())
                {
                    hullAudioSource.Play();
                }

                this.hullAudioSource.SetParameter("Tank_Speed", currentMovementMagnitude);

                // Super speed means any target speed above the inspector speed.
                if (tankProperties.TargetMovementSpeed > originalMoveSpeed)
                {
                    superSpeed = true;
                    this.hullAudioSource.SetParameter("Super_Speed", 1);
                }
                else if (tankProperties.TargetMovementSpeed <= originalMoveSpeed && superSpeed)
                {
                    superSpeed = false;
                    this.hullAudioSource.SetParameter("Super_Speed", 0);
                }
                
            }
            else if (hullAudioSource.IsPlaying())
            {
                hullAudioSource.Stop();
            }
        }
    }

    void GravitateAddedForce()
    {
        // addedForce is a distance per step, so the pull per step is gravity's magnitude times the
        // step squared, and addedForce decays toward zero.
        this.addedForce = Vector3.MoveTowards(this.addedForce, Vector3.zero, Time.fixedDeltaTime * Time.fixedDeltaTime * Mathf.Abs(gravity));
    }

    /// <summary>
    /// OnNotMoving and OnMoving fire on every call while in that state, not only on transitions. A
    /// transition takes effect in the value returned by the same call.
    /// </summary>
    TankState GetTankState()
    {
        switch (this.tankState)
        {
            case TankState.IDLE:
                OnNotMoving?.Invoke();
                if (currentMovementMagnitude > steeringDeadZone)
                {
                    tankState = TankState.MOVING;
                }
                break;
            case TankState.MOVING:
                OnMoving?.Invoke();
                if (currentMovementMagnitude <= steeringDeadZone)
                {
                    tankState = TankState.IDLE;
                }
                break;
            case TankState.DAMAGED:
                break;
            case TankState.DESTROYED:
                break;
            case TankState.RESPAWNING:
                break;
        }
        return tankState;
    }
    
    /// <summary>
    /// Local or server tanks report the position before this step's move, and others report the
    /// current rigidbody position; both use totalVelocity.
    /// </summary>
    public TankData GetTankData()
    {
        if (TankPropertiesList.IsPlayerOrNpcLocalTank(player) || BoltNetwork.IsServer)
        {
            return new TankData(this.lastPosition, this.visualBot.rotation, this.totalVelocity, !IsActorDead());
        }
        else
        {
            return new TankData(this.rbody.position, this.visualBot.rotation, this.totalVelocity, !IsActorDead());
        }
    }

    public void SetTankData(TankData tankData)
    {
        rbody.MovePosition(tankData.position);

    }

    /// <summary>
    /// Skips inactive or uninitialized tanks. The order matters: addedForce decays before Drive
    /// uses it, and moveDirection eases only after Drive, so Drive uses last step's direction.
    /// </summary>
    public void UpdateTankBehaviour()
    {
        if (this.tankProperties == null || !this.gameObject.activeSelf)
        {
            return;
        }

        //SO_maxHealth will always be the source of truth, this can be changed via packets
        if (maxHealth != SO_maxHealth.Variable)
        {
            maxHealth = SO_maxHealth.Variable;
        }

        if (useGravity)
        {
            GravitateAddedForce();
        }

        // IDLE does not turn the hull, and DESTROYED or RESPAWNING tanks neither move nor aim.
        switch (GetTankState())
        {
            case TankState.IDLE:
                Move();
                TurnBarrel();
                break;
            case TankState.MOVING:
                Move();
                TurnBase();
                TurnBarrel();
                break;
            case TankState.DAMAGED:
                Move();
                TurnBase();
                TurnBarrel();
                break;
            case TankState.DESTROYED:
                break;
            case TankState.RESPAWNING:
                break;
        }
        
        UpdateMoveSpeed();
        UpdateStunMultiplier();
        UpdateMovementMagnitude();
        UpdateMoveDirection();
    }

    void UpdateHonkTimer()
    {
        this.honkTimer = Mathf.Max(this.honkTimer - Time.deltaTime, 0);
    }
    
    /// <summary>
    /// Reversal example: last input (0,0,1) and stick pulled to (0,0,-1) gives a dot of -1, so the
    /// tank goes BACKWARD with hull target (0,0,1) and reverses. A 90° change gives a dot of 0 and
    /// no flip.
    /// </summary>
    void Move()
    {
        switch (driveDirection)
        {
            case DriveDirection.FORWARD:
                if (leftJoyInput.magnitude > steeringDeadZone && Vector3.Dot(this.lastLeftJoyInput, this.leftJoyInput) < 0)
                {
                    driveDirection = DriveDirection.BACKWARD;
                }

                break;
            case DriveDirection.BACKWARD:
                if (leftJoyInput.magnitude > steeringDeadZone && Vector3.Dot(this.lastLeftJoyInput, this.leftJoyInput) < 0)
                {
                    driveDirection = DriveDirection.FORWARD;
                }

                break;
        }

        if (driveDirection is DriveDirection.FORWARD && leftJoyInput.magnitude > steeringDeadZone)
        {
            moveDirectionTarget = 1;
            botRotationTarget = leftJoyInput;
        }
        else if (driveDirection is DriveDirection.BACKWARD && leftJoyInput.magnitude > steeringDeadZone)
        {
            moveDirectionTarget = -1;
            botRotationTarget = leftJoyInput * -1;
        }
        else
        {
            moveDirectionTarget = 0;
        }
        
        // Drive runs with the current eased moveDirection, not the target just set.
        Drive();

        // Inputs inside the dead zone are not stored, so releasing the stick keeps the previous
        // reference direction.
        if (leftJoyInput.magnitude > steeringDeadZone)
        {
            lastLeftJoyInput = leftJoyInput;
        }
    }

    public void ActivateSmoothCorrection()
    {
        this.applySmoothCorrection = true;
    }
    
    /// <summary>
    /// Zeroes physics velocity and moves by MovePosition only. The target per step is hull forward
    /// × moveDirection × currentSpeed × fixedDeltaTime. With moveSpeed 10, magnitude 1 and stun 1
    /// at a 0.02 step, that is 0.2 units, and normal grip covers 70% of the gap per step.
    /// </summary>
    void Drive()
    {
        rbody.velocity = Vector3.zero;

        Vector3 lerpSpeed = visualBot.forward * moveDirection;

        currentSpeed = moveSpeed * currentMovementMagnitude * stunMultiplier;
        tankProperties.CurrentMovementSpeed = currentSpeed;
        
        Vector3 targetPos = lerpSpeed * currentSpeed;
        
        //rbody somehow (sometimes?) gets destroyed, a try/catch here solves the issue
        try
        {
            if (col == null)
            {
	            col = GetComponent<SphereCollider>();
            }
            
            Vector3 newVelocity;

            if (slipperyToggle.TriggerableBool)
            {
                // Low, fixed blend rate plus a 1.1× target gives more top speed but sluggish
                // response.
                slipperyLerper = slipperyAmount;
                newVelocity = Vector3.Lerp(currentVelocity, targetPos * speedMultiplier * Time.fixedDeltaTime, Time.fixedDeltaTime * slipperyLerper);
            }
            else
            {
                // Grip returns gradually after slippery mode ends, as the rate eases toward 35 at
                // 1×fixedDeltaTime per step.
                slipperyLerper = Mathf.Lerp(slipperyLerper, 35, Time.fixedDeltaTime * slipperyLerpSpeed);
                newVelocity = Vector3.Lerp(currentVelocity, targetPos * Time.fixedDeltaTime, Time.fixedDeltaTime * slipperyLerper);
            }

            // Stored before moving so GetTankData can report the pre-move position.
            lastPosition = rbody.position;
            currentVelocity = newVelocity;

            totalVelocity = currentVelocity + addedForce;

            rbody.MovePosition(lastPosition + totalVelocity);
            
            //If there is client correction and needed to update the visuals properly, the visualParent will smoothen the visual correction on the server
            if (this.applySmoothCorrection)
            {
                tankVisualParent.position = Vector3.Lerp(tankVisualParent.position, rbody.position,
	                Time.fixedDeltaTime * tankVisualLerpSpeed);

                // Ends smoothing and snaps once within 0.05 units, so the lerp does not trail
                // forever.
                if (Vector3.Distance(tankVisualParent.position, rbody.position) < .05f)
                {
                    applySmoothCorrection = false;
                    tankVisualParent.position = rbody.position;
                }
            }
            else
            {
                tankVisualParent.position = rbody.position;
            }
        }
        catch
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            {
                Debug.Log("A non critical error occured when trying to get the rigidbody from the tank");
            }
        }
    }

    /// <summary>
    /// Values above 1 become 1, and only an exact 1 allows instant barrel rotation.
    /// </summary>
    public void SetTurnSpeedMultiplier(float multiplier)
    {
        this.turnSpeedMultiplier = Mathf.Clamp01(multiplier);
    }

    /// <summary>
    /// Uses the botRotationTarget that Move set earlier in the same step.
    /// </summary>
    void TurnBase()
    {
        if (leftJoyInput.magnitude > steeringDeadZone)
        {
            RotateVisual(botRotationTarget, ref visualBot, turnSpeed);
        }
    }

    /// <summary>
    /// Rotates the turret toward the right stick when it is outside the dead zone. With instant
    /// rotation and full turn speed, an infinite speed makes the Lerp factor clamp to 1 and snap.
    /// The turret sound plays until the heading is within 2 degrees.
    /// </summary>
    void TurnBarrel()
    {
        if (rightJoyInput.magnitude > steeringDeadZone)
        {
            if (this.instantBarrelRotation && turnSpeedMultiplier == 1)
            {
                RotateVisual(rightJoyInput, ref visualTop, Mathf.Infinity);
            }
            else
            {
                RotateVisual(rightJoyInput, ref visualTop, turnSpeed * turnSpeedMultiplier);
            }
            //get forward direction of the top visual to calculate the difference between it and the target
            Vector3 visualForward = visualTop.forward;
            
            //calculate the difference between the forward of the visual and the desired target
            float neededdifference = Mathf.Abs(Mathf.Atan2(visualForward.z, visualForward.x) - Mathf.Atan2(rightJoyInput.z, rightJoyInput.x)) * Mathf.Rad2Deg;
            
            //play a sound while the difference is larger than 2 degrees (not exactly facing our target)
            if (neededdifference > 2)
            {
                if (!turretAudioSource.IsPlaying())
                {
                    turretAudioSource.Play();
                }
            }
            else
            {
                if (turretAudioSource.IsPlaying())
                {
                    turretAudioSource.Stop();
                }
            }
        }
        else
        {
            // No aim input stops the turret sound unconditionally.
            turretAudioSource.Stop();
        }
    }

    /// <summary>
    /// The Lerp factor is speed×fixedDeltaTime clamped to 1. At turnSpeed 20 and a 0.02 step it is
    /// 0.4, covering 40% of the remaining rotation per call.
    /// </summary>
    void RotateVisual(Vector3 target, ref Transform visual, float speed)
    {
        visual.rotation = Quaternion.Lerp(visual.rotation, Quaternion.LookRotation(target),
            Time.fixedDeltaTime * speed);
    }

    void UpdateMoveDirection()
    {
        moveDirection = Mathf.Lerp(moveDirection, moveDirectionTarget, Time.fixedDeltaTime * acceleration);
    }
    
    public static bool debugTakeDamage = true;

    /// <summary>
    /// Hits are ignored while the invincibility timer is positive or the tank is invulnerable; the
    /// return value reports death either way.
    /// </summary>
    public override bool Damage(Damage damage)
    {
        if (this.invincibilityFramesTimer <= 0 && !this.invulnerable)
        {
            this.damageStrategy.Damage(damage);
        }

        return IsActorDead();
    }

    /// <summary>
    /// Clamps property health at 0 before the base damage. A surviving tank gets a jump reaction
    /// and is marked DAMAGED. Its invincibility is raised to at least TankInvincibleTime, never
    /// shortened.
    /// </summary>
    public void ChangeHealth(int hitPoints)
    {
        if (debugTakeDamage)
        {
            tankProperties.Health = Mathf.Max(tankProperties.Health - hitPoints, 0);
            base.Damage(hitPoints);
        }

        if (tankProperties.Health > 0)
        {
            if (useGravity && this.tankJumping != null)
            {
                this.tankJumping.Damage();
            }
            
            if (this.invincibilityFramesTimer < tankProperties.TankInvincibleTime)
            {
                this.invincibilityFramesTimer = tankProperties.TankInvincibleTime;
            }

            tankState = TankState.DAMAGED;
        }
    }

    void ResetDrivingStyles()
    {
        this.slipperyToggle.Trigger(false);
        this.slipperyLerper = 35;
    }
    
    /// <summary>
    /// Deactivates the tank, places it at the found spawn point or at startPosition, and clears all
    /// motion and health state. The tank then stays inactive in RESPAWNING until MakeVulnerable
    /// reactivates it.
    /// </summary>
    public void BaseResetTank(DrivingStyle drivingStyle = DrivingStyle.NORMAL)
    {
        ResetDrivingStyles();

        if (drivingStyle is DrivingStyle.SLIPPERY)
        {
            this.slipperyToggle.Trigger(true);
        }
        
        gameObject.SetActive(false);

        // Searched again on every reset so spawn sets present at that moment are used.
        FindSpawnPoint();

        if (spawnPointExternallySet && spawnPoint != null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            {
                Debug.Log("<color=blue>Spawnpoint set externally : new spawnpoint " + spawnPoint.position + "</color>");
            }

            // Transform, visual parent and rigidbody are all moved, so neither the visual nor the
            // physics body keeps the old spot.
            transform.position = spawnPoint.position;
            tankVisualParent.position = spawnPoint.position;
            rbody.position = spawnPoint.position;
            visualBot.rotation = spawnPoint.rotation;
            visualTop.rotation = spawnPoint.rotation;
            spawnIndicator.Activate(spawnPoint.position);

        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            {
                Debug.Log("<color=blue>Spawnpoint not set : new spawnpoint " + startPosition + "</color>");
            }

            transform.position = startPosition;
            tankVisualParent.position = startPosition;
            rbody.position = startPosition;
            visualBot.rotation = Quaternion.identity;
            visualTop.rotation = Quaternion.identity;
            spawnIndicator.Activate(startPosition);
        }

        tankState = TankState.RESPAWNING;
        rbody.velocity = Vector3.zero;
        addedForce = Vector3.zero;

        targetMovementMagnitude = 0;
        currentMovementMagnitude = 0;
        currentVelocity = Vector3.zero;
        currentSpeed = 0;
        tankProperties.TargetMovementSpeed = originalMoveSpeed;
        moveDirectionTarget = 0;
        // Re-seeds the reversal check from the new hull facing.
        lastLeftJoyInput = visualBot.forward;
        invincibilityFramesTimer = 0;
        tankProperties.Health = maxHealth;
        health = tankProperties.Health;
        
        OnBaseResetTank?.Invoke();
    }

    /// <summary>
    /// Cancels a pending FullReset and hides the spawn indicator, then starts the respawn after
    /// respawnTime seconds.
    /// </summary>
    public void ResetTank(float respawnTime = 0)
    {
        OnResetTank?.Invoke();
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
        {
            Debug.Log("<color=blue>RESPAWN TANK</color>");
        }

        //used to cancel the death animation timer 
        CancelInvoke("FullReset");

        spawnIndicator.Deactivate();
        
        // Names used with Invoke and CancelInvoke must match the method names exactly.
        Invoke("InvokedRespawn", respawnTime);
    }

    private void InvokedRespawn()
    {
        InvulnerabilityOnRespawn();
        
        OnRespawnStart?.Invoke();
    }
    
    /// <summary>
    /// CancelInvoke with no name also cancels a pending MakeVulnerable, so a despawned tank stays
    /// inactive.
    /// </summary>
    public void Despawn()
    {
        //used to cancel the death animation timer and a respawn under way
        CancelInvoke();

        if (gameObject.activeSelf)
        {
            tankVisualParent.gameObject.SetActive(false);
            gameObject.SetActive(false);
            OnDespawn?.Invoke();
        }
    }

    /// <summary>
    /// Schedules FullReset after one second; ResetTank and Despawn cancel it.
    /// </summary>
    public void InvokeRespawnTank()
    {
        Invoke("FullReset", 1f);
    }

    public void FullReset()
    {
        BaseResetTank(DrivingStyle.NORMAL);
        ResetTank();
    }

    /// <summary>
    /// Invulnerability lasts half of the game's respawn time before MakeVulnerable ends it.
    /// </summary>
    public void InvulnerabilityOnRespawn()
    {
        tankProperties.TankInvulnerable = true;
        invulnerable = true;
        Invoke("MakeVulnerable", GameManager.GetRespawnTime() * .5f);
    }

    /// <summary>
    /// Ends the respawn by returning to IDLE, reactivating the tank and its visuals, and clearing
    /// invulnerability.
    /// </summary>
    private void MakeVulnerable()
    {
        tankState = TankState.IDLE;

        //extra safeguard when somehow ResetTank gets called right before this invoke
        gameObject.SetActive(true);

        tankProperties.TankInvulnerable = false;
        invulnerable = false;
        tankVisualParent.gameObject.SetActive(true);
        
        OnRespawnFinished?.Invoke();

        if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            Debug.Log("Tank is Vulnerable");
    }

    /// <summary>
    /// Toggling the explosion off and on restarts it at the tank's position. Deactivating the tank
    /// also triggers OnDisable, which hides the visuals.
    /// </summary>
    public override void DestroyActor(bool spawnAOE = false)
    {
        tankState = TankState.DESTROYED;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
        {
            Debug.Log("<color=red>DESTROY TANK - </color>" + player);
        }

        if (deathExplosionInstance != null)
        {
            deathExplosionInstance.transform.position = this.transform.position;
            deathExplosionInstance.SetActive(false);
            deathExplosionInstance.SetActive(true);
        }

        gameObject.SetActive(false);
        
        if(OnTankDeath != null)
            OnTankDeath(this);
    }

    /// <summary>
    /// Stores the lookup result and records whether it was found.
    /// </summary>
    public void FindSpawnPoint()
    {
        spawnPoint = GetPlayerSpawnLocation(spawningOrder);

        if (spawnPoint != null)
        {
            spawnPointExternallySet = true;
        }
        else
        {
            spawnPointExternallySet = false;
        }
    }
    
    /// <summary>
    /// Chooses the SpawnLocations with the lowest Priority below 99, keeping the first found on
    /// ties. With none qualifying, the chosen set stays null, the NullReferenceException is caught,
    /// and null is returned.
    /// </summary>
    public SpawnLocations.SpawnInformation GetPlayerSpawnLocation(int index)
    {
        try
        {
            SpawnLocations[] spawnLocations = FindObjectsOfType<SpawnLocations>();

            SpawnLocations chosenSpawnLocationSet = null;
            int spawnLocationPriority = 99;

            foreach (SpawnLocations spawnLocation in spawnLocations)
            {
                if (spawnLocation.Priority < spawnLocationPriority)
                {
                    chosenSpawnLocationSet = spawnLocation;
                    spawnLocationPriority = spawnLocation.Priority;
                }
            }

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            {
                Debug.Log("------> " + chosenSpawnLocationSet.gameObject.name);
            }

            SpawnLocations.SpawnInformation spawnInformation = chosenSpawnLocationSet.GetSpawnPoint(index);

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            {
                Debug.Log("SpawnPoint locating at position: " + index + " Name: " + chosenSpawnLocationSet);
            }

            return spawnInformation;
        }
        catch (NullReferenceException e)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            {
                Debug.Log("Tank spawn point was not found, using the same spawn point as last level " + e);
            }

            return null;
        }
        
    }

    public void SetMovementVariables(Vector3 leftJoy, Vector3 rightJoy)
    {
        SetMovementDirection(leftJoy);

        SetAimDirection(rightJoy);
    }

    /// <summary>
    /// Ignored while the tank is inactive, so input during respawn is dropped. The flattened
    /// input's length becomes the target magnitude unclamped, so (0.6,0,0.8) gives 1.
    /// </summary>
    public void SetMovementDirection(Vector3 moveDirection)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        moveDirection.y = 0;
        leftJoyInput = moveDirection;

        targetMovementMagnitude = moveDirection.magnitude;
    }

    public void SetAimDirection(Vector3 aimDirection)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        aimDirection.y = 0;
        rightJoyInput = aimDirection;
    }

    public override Players Player
    {
        get => player;
        set => player = value;
    }
    
    public Rigidbody RigidBody
    {
        get => rbody;
    }

    /// <summary>
    /// Index passed to the chosen spawn set to pick this tank's point.
    /// </summary>
    public int spawningOrder;
    
    /// <summary>
    /// Fetched lazily in Drive when null.
    /// </summary>
    [NonSerialized] public SphereCollider col;
}
