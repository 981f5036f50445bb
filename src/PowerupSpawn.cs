using System.Collections.Generic;
using UnityEngine;
using System;
using Bolt;

/// <summary>
/// Station that holds one Powerup child, picks its type and cycles it through pickup, recharge and
/// respawn. The state enum values order that cycle.
/// </summary>
public class PowerupSpawn : Saveable_Entity
{
    public enum PowerupState
    {
        NOT_INITIALIZED = 0,
        SPAWNED_AND_IDLE = 1,
        STARTING_RESPAWN = 2,
        RESPAWNING = 3,
        END_RESPAWNING = 4
    }

    /// <summary>
    /// The default enum value is NOT_INITIALIZED, so Update does nothing until Initialize has run.
    /// </summary>
    private PowerupState powerupState = new PowerupState();
    [Header("Saved Fields")]
    [HideInInspector] public string singlePowerupPath;

    [SerializeField] private PowerupSpawnerElement singlePowerup;
    private Powerup powerup;

    public int PowerupID { get; set; }

    [HeaderAttribute("Powerup Spawner Settings")]
    public bool setRandomWithinCategory = true;

    /// <summary>
    /// This reads and writes currentPowerup, not singlePowerup.
    /// </summary>
    public PowerupSpawnerElement PowerupType { get { return currentPowerup; } set { currentPowerup = value; } }

    public bool RandomWithinCategory { get { return setRandomWithinCategory; } set { setRandomWithinCategory = value; } }

    public float RespawnTime { get { return respawnTime; } set { respawnTime = value; } }

    public Powerup MyPowerup { get { return powerup; } set { powerup = value; } }

    public bool HasPowerupActive { get { return powerupState == PowerupState.SPAWNED_AND_IDLE; } }

    [Tooltip("Default weapons")]
    public bool useTier1 = true; // MAIN
    [Tooltip("A bit more powerful weapons, but not super")]
    public bool useTier2 = true; // SPECIAL
    [Tooltip("Super weapons")]
    public bool useTier3 = false; // SUPER

    private PowerupSpawnerElement currentPowerup;

    public bool startWithRespawning = false;
    public float respawnTime = 6f;
    private float respawnTimer = 0;

    /// <summary>
    /// Weights for the different tiers of powerups
    /// Starts at 0
    /// </summary>
    private List<int> weights = new List<int>();

    /// <summary>
    /// Used for setting randomness
    /// </summary>
    [SerializeField] private IntVariable powerupSeed;
    private int randomnessSeed;

    #region PowerupEvents

    /// <summary>
    /// Triggers to other classes when powerup is removed
    /// </summary>
    public Action<PowerupSpawn> OnPowerupPickedUp;
    /// <summary>
    /// respawnTimer / respawnTime, e.g. 3 of 6 seconds gives 0.5.
    /// </summary>
    public Action<float> OnRecharge; // Amount of recharging [0 - 1] where 0 is empty and 1 is completely full
    public Action<PowerupState> OnPowerupStateChanged; // Called when station changes state
    public Action<PowerupSpawnerElement> OnPowerupChanged; // Called when powerup type is changed

    /// <summary>
    /// Raised for every station once its Initialize has finished.
    /// </summary>
    public static Action<PowerupSpawn> OnPowerupSpawnInitialized;

    #endregion

    #region StaticVariables

    [Header("Powerup lists")]
    private static bool globalInitialize = false;
    /// <summary>
    /// These lists are static and filled once, so every station shares the same tier lists for as
    /// long as globalInitialize stays true.
    /// </summary>
    private static Dictionary<PowerupSpawnerElement.PowerupTier, PowerupListVariable> powerupLists = new Dictionary<PowerupSpawnerElement.PowerupTier, PowerupListVariable>();
    private static PowerupListVariable tierPowerupList;

    #endregion
    #region OfflineFunctions

    public override void ReadyFields()
    {
    }

    #region PowerupPickupEvent
    public override void OnEvent(PowerupPickupEvent evnt)
    {
        // Pickup events reach every station, so each one acts only on its own ID. The seed comes
        // from the event before the pickup resets the station.
        if (evnt.ID == PowerupID)
        {
            powerup.CurrentSeed = evnt.Seed;
            OnPowerupPickup();
        }
    }
    #endregion

    /// <summary>
    /// Initialize the powerup when it has been initialized, which means that the ID has been given and a seed has been set
    /// </summary>
    private void Start()
    {
        if( !initialized )
        {
            Initialize();
        }
    }

    public override void Init()
    {
        base.Init();

        // Get powerup from filepath
        string[] split = singlePowerupPath.Split('/');
        // Drops the first two path segments and the extension so the rest can be used as a
        // Resources path. For example "A/Resources/Powerups/Gun.asset" becomes "Powerups/Gun".
        string path = "";
        for( int i = 2; i < split.Length; i++ )
        {
            if( i != 2 )
            {
                path += "/";
            }
            path += split[i];
        }
        string[] split2 = path.Split('.');
        singlePowerup = Resources.Load<PowerupSpawnerElement>( split2[0] );

        // The ID must be set before Initialize, because the randomness seed is derived from it.
        PowerupID = GetComponent<LevelEntity>().id;

        Initialize();
    }

    /// <summary>
    /// Calculates the randomness seed based on the powerup ID and the powerup seed
    /// </summary>
    private void CalculateRandomnessSeed()
    {
        // Stations share the global seed but get different IDs, so each one draws its own
        // sequence. For example, seed 100 with ID 3 gives 103.
        randomnessSeed = powerupSeed.Variable + PowerupID;
    }

    /// <summary>
    /// Initializes the station with all the settings needed
    /// </summary>
    public void Initialize()
    {
        // The order matters here. The lists and weights must exist and the seed must be set before
        // ChangePowerup picks a random type.
        SetupGlobalPowerupSettings();
        SetupWeights();
        CalculateRandomnessSeed();

        powerup = GetComponentInChildren<Powerup>();
        ChangePowerup();
        powerup.Initialize( currentPowerup );

        powerup.OnPowerupPickedUp += OnPowerupPickup;
        powerup.OnPowerupDespawned += OnPowerupDespawn;
        powerup.OnPowerupDenied += OnPowerupDenial;

        // Either path ends with the station spawned. STARTING_RESPAWN waits respawnTime first,
        // while END_RESPAWNING shows the powerup at once.
        if( startWithRespawning )
        {
            ChangePowerupState( PowerupState.STARTING_RESPAWN );
        }
        else
        {
            ChangePowerupState( PowerupState.END_RESPAWNING );
        }

        OnPowerupSpawnInitialized?.Invoke(this);

        initialized = true;
    }

    /// <summary>
    /// Setups the global powerup settings.
    /// Only needed once per round, doesn't need to be in each station.
    /// </summary>
    private static void SetupGlobalPowerupSettings()
    {
        if( !globalInitialize )
        {
            // Initialize powerup lists
            for( int i = 0; i < 3; i++ )
            {
                PowerupListVariable powerupList = new PowerupListVariable();
                powerupLists.Add( ( PowerupSpawnerElement.PowerupTier ) i, powerupList );
            }
            // Assign powerups to lists
            PowerupSpawnerElement[] powerups = Resources.LoadAll<PowerupSpawnerElement>( AssetPathsUtil.powerupElements );
            foreach( PowerupSpawnerElement powerup in powerups )
            {
                if( !powerup.ignoredBySpawner && powerup.active )
                {
                    if( powerupLists.TryGetValue( powerup.tier, out tierPowerupList ) )
                    {
                        tierPowerupList.Variable.Add( powerup );
                    }
                }
            }

            globalInitialize = true;
        }
    }

    /// <summary>
    /// Changes the state of the station
    /// </summary>
    /// <param name="newPowerupState">New state.</param>
    private void ChangePowerupState( PowerupState newPowerupState )
    {
        // Entering STARTING_RESPAWN or END_RESPAWNING moves straight on to the next state.
        // Listeners therefore get the nested later states first and this one last.
        powerupState = newPowerupState;

        switch( powerupState )
        {
            case PowerupState.STARTING_RESPAWN:
                StartRespawning();
                break;
            case PowerupState.END_RESPAWNING:
                SpawnNewPowerup();
                break;
        }
        OnPowerupStateChanged?.Invoke( newPowerupState );
    }

    #region SpawnerFunctions

    /// <summary>
    /// Starts the respawning process
    /// </summary>
    private void StartRespawning()
    {
        // The new type is picked while the powerup is hidden, so the ring colour changes at the
        // start of the recharge.
        powerup.gameObject.SetActive(false);
        ChangePowerup();
        powerup.SetPowerupType(currentPowerup);

        respawnTimer = 0;

        ChangePowerupState(PowerupState.RESPAWNING);
    }

    /// <summary>
    /// Recharges the station
    /// </summary>
    private void Recharge()
    {
        if( powerupState == PowerupState.RESPAWNING )
        {
            // Clamping makes the time reach exactly respawnTime, so the equality check below can
            // be met.
            respawnTimer = Mathf.Min( respawnTimer + Time.deltaTime, respawnTime );
            OnRecharge?.Invoke( respawnTimer / respawnTime );

            // If the station is finished recharging
            if( respawnTimer == respawnTime )
            {
                ChangePowerupState( PowerupState.END_RESPAWNING );
            }
        }
    }

    /// <summary>
    /// Each ticket adds one entry to the list. With all three tiers on there are 22 entries, giving
    /// tier 0 a chance of 20/22 and tiers 1 and 2 a chance of 1/22 each. This only ever adds, so
    /// calling Initialize again grows the list.
    /// </summary>
    private void SetupWeights()
    {
        if( useTier1 )
        {
            AddWeights( 20, 0 );
        }
        if( useTier2 )
        {
            AddWeights( 1, 1 );
        }
        if( useTier3 )
        {
            AddWeights( 1, 2 );
        }
    }

    /// <summary>
    /// Adds weights of the corresponding value, used when
    /// selecting a random powerup that is denoted with 0, 1, 2 in
    /// the weights list. Lower value means more likely to spawn.
    /// </summary>
    /// <param name="tickets"></param>
    /// <param name="value"></param>
    private void AddWeights( int tickets, int value )
    {
        for( int i = 0; i < tickets; i++ )
        {
            weights.Add( value );
        }
    }

    /// <summary>
    /// Upon calling destroy, remove event listeners
    /// </summary>
    private void OnDestroy()
    {
        powerup.OnPowerupPickedUp -= OnPowerupPickup;
        powerup.OnPowerupDespawned -= OnPowerupDespawn;
        powerup.OnPowerupDenied -= OnPowerupDenial;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // We do not draw anything on the UI, if not initialized
        if( powerupState == PowerupState.NOT_INITIALIZED )
        {
            return;
        }

        Recharge();
    }

    /// <summary>
    /// Selects a random powerup.
    /// </summary>
    /// <returns>The random powerup.</returns>
    private PowerupSpawnerElement SelectRandomPowerup()
    {
        try
        {
            // Online, the seed is set before each draw so that every peer picks the same powerup.
            // It then advances, and the new value is passed to the powerup.
            if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
            {
                UnityEngine.Random.InitState(randomnessSeed);

                randomnessSeed += 1;
                powerup.CurrentSeed = randomnessSeed;
            }
        }
        catch (System.InvalidOperationException)
        {
            // HACK: This code kinda assumes that we are using Bolt in the project,
            // it could be decoupled by moving creation of powerups out of Spawner and
            // into a subclass.
            // During some scenarios, IsSinglePlayer can throw InvalidOperationException,
            // this hack should push us forward in the short term.
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.POWERUP))
            {
                Debug.LogError("Error when checking if !IsSinglePlayer before setting seed in PowerupSpawn");
            }
        }

        PowerupSpawnerElement selectedPowerup = null;

        // Select a random powerup type based on weights
        int selectedWeight = weights[UnityEngine.Random.Range(0, weights.Count)];
        if( powerupLists.TryGetValue( ( PowerupSpawnerElement.PowerupTier ) selectedWeight, out tierPowerupList ) )
        {
            selectedPowerup = tierPowerupList.Variable[UnityEngine.Random.Range(0, tierPowerupList.Variable.Count)];
        }

        return selectedPowerup;
    }

    private void ChangePowerup()
    {
        if( setRandomWithinCategory )
        {
            currentPowerup = SelectRandomPowerup();
        }
        else
        {
            currentPowerup = singlePowerup;
        }
        OnPowerupChanged?.Invoke( currentPowerup );
    }

    /// <summary>
    /// Runs when a powerup has been picked up.
    /// </summary>
    private void OnPowerupPickup()
    {
        ChangePowerupState( PowerupState.STARTING_RESPAWN );
    }

    public void SpawnNewPowerup()
    {
        powerup.gameObject.SetActive( true );
        ChangePowerupState( PowerupState.SPAWNED_AND_IDLE );
    }

    /// <summary>
    /// The handler is removed before Destroy, so this despawn is handled only once.
    /// </summary>
    private void OnPowerupDespawn()
    {
        powerup.OnPowerupDespawned -= OnPowerupDespawn;
        Destroy( gameObject );
    }

    /// <summary>
    /// Both the "extinguish" of the powerup remains its position and the powerup is triggered again after a cooldown
    /// It rather "resets" the power up spawner
    /// </summary>
    private void OnPowerupDenial()
    {

    }

    #endregion
    #endregion
}
