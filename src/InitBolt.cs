/*
 * Drives the Photon Bolt networking lifecycle for one scene object: starting single-player,
 * hosting, quick-joining and joining by room code, and restarting Bolt to move between those
 * modes. Public entry points such as CreateServer, QuickJoin and StartLocalPlay call ShutdownBolt.
 * That either shuts a running Bolt down and stores the next mode in initializerStateOnBoltRestart,
 * so OnBoltShutdownDone can pass it to StartBolt, or starts Bolt at once. BoltStartDone then
 * creates or joins a session and promotes boltState from its Starting value to the matching
 * Running value, while Update polls per-mode state methods each frame. Static fields and Action
 * events let other components follow progress, and the static serverInfo room properties outlive
 * restarts so host migration can reuse them.
 */
using Bolt;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using Bolt.Matchmaking;
using UdpKit;
using UdpKit.platform.photon;
using UnityEngine;
using Bolt.Photon;
using Photon.Realtime;
using Rewired;


public class InitBolt : GlobalEventListener
{
    /// <summary>
    /// Mode the initializer is in. Update runs a state method only for SelectMode, QuickJoin,
    /// StartServer, LocalPlay and Started. The same value is carried through a Bolt restart to tell
    /// StartBolt what to launch next.
    /// </summary>
    public enum InitializerState
    {
        None,
        SelectMode,
        QuickJoin,
        StartServer,
        JoinServerViaID,
        AttemptJoinServerViaID,
        JoinBackupHost,
        LocalPlay,
        Started,
        HostMigration,
    }

    /// <summary>
    /// Launch progress of Bolt itself. Each Starting value is set around a launch, and
    /// BoltStartDone turns StartingClient, StartingOnlineServer and StartingSinglePlayer into the
    /// matching Running value.
    /// </summary>
    public enum BoltState
    {
        StartingOnlineServer,
        StartingClient,
        StartingSinglePlayer,
        RunningOnlineServer,
        RunningClient,
        RunningSinglePlayer,
    }

    /// <summary>
    /// Client connection progress reported through OnConnectionStateChanged; ChangeConnectionState
    /// raises the event only when the value differs from the last one raised.
    /// </summary>
    public enum ConnectionState
    {
        NONE,
        NOTCONNECTED,
        ATTEMPTING_TO_CONNECT,
        CONNECTION_FAILED,
        CONNECTED,
    }

    /// <summary>
    /// Chooses which join call BoltStartDone makes after a restart for a code join. NUMBERS joins
    /// by ID with connectID; MATCHNAME joins by name with matchName.
    /// </summary>
    public enum IDType
    {
        NUMBERS,
        MATCHNAME,
    }

    /// <summary>
    /// Progress steps published through OnInitBoltStateChanged for listeners to react to; raising
    /// one changes no state in this class.
    /// </summary>
    public enum InitBoltState
    {
        OnStartingOnlineServer,
        OnRunningOnlineServer,
        OnStartingSinglePlayerServer,
        OnRunningSinglePlayerServer,
        OnEnterIDJoin,
        OnAttemptingIDJoin,
        OnClientConnectedAndReady,
        OnConnectionViaIDFailed,
        OnConnectionFailed,
        OnEnterQuickJoin,
        OnSearchingForMatch,
        OnQuickJoinTakingLong,
        OnQuickJoinTakingEvenLonger,
        OnEnterMatch,
        OnHostLeftTheGame,
        OnMigratingToBackupHost,
        OnResumeAfterMigrating,
        OnExpandingSearch,
        OnWaitingToJoinGame,
        OnTimedOut,
    }

    /// <summary>
    /// Network simulation inputs read by CreateConfig. A ping of 40 gives a simulated mean of 80,
    /// and simulation is switched on only when either value is above zero.
    /// </summary>
    [SerializeField] private IntVariable simulatedPing;
    [SerializeField] private FloatVariable simulatedPacketLoss;

    [SerializeField] private GameObject levelManagerCallbacksPrefab;
    private Network_LevelManagerCallbacks levelManagerCallbacks;
    private LevelManager levelManager;
    private ColorMenu colorMenu;

    /// <summary>
    /// Previous initializer state, compared in Update so OnInitializerStateChanged fires after a
    /// change; ChangeInitializerState also writes it.
    /// </summary>
    private InitializerState lastInitializerState;
    private ConnectionState lastConnectionState = ConnectionState.NOTCONNECTED;

    private string map;
    private Guid serverID = new Guid();

    /// <summary>
    /// Same list as ConnectionPings, exposed read-only; Connected appends one network ping per new
    /// connection.
    /// </summary>
    public List<float> GetPings
    {
        get
        {
            return ConnectionPings;
        }
    }

    private List<float> connectionPings = new List<float>();
    public List<float> ConnectionPings
    {
        get
        {
            return connectionPings;
        }
        set
        {
            connectionPings = value;
        }
    }

    /// <summary>
    /// Remote frame of each connection at the moment it connected, appended in Connected in the
    /// same order as connectionPings.
    /// </summary>
    private List<float> connectionFrameDifference = new List<float>();
    public List<float> GetFrameDiff
    {
        get
        {
            return connectionFrameDifference;
        }
    }

    public Guid ServerID
    {
        get
        {
            return serverID;
        }
    }

    /// <summary>
    /// Room properties shared by every instance and kept across Bolt restarts. They stay null until
    /// InitServerInfo or BoltStartDone fills them. SetRoomVisibility, UpdatePhotonRoomInfo and
    /// ConnectRequest read them directly, so serverInfo has to exist before those run.
    /// </summary>
    private static PhotonRoomProperties serverInfo;
    public static PhotonRoomProperties ServerInfo
    {
        get
        {
            return serverInfo;
        }
    }

    /// <summary>
    /// Token sent with each join request; InitConnectionInfo rebuilds it before every join so
    /// nickname, colour key, client id and version are current.
    /// </summary>
    private ProtocolTokens.ConnectionInfo currentConnectionInfo;

    private string serverPassword = "";

    /// <summary>
    /// Room code for a NUMBERS join, set by AttemptConnectionWithID and read in BoltStartDone once
    /// the client restart completes.
    /// </summary>
    public static string connectID;
    /// <summary>
    /// Name joined for MATCHNAME and backup-host joins, set by AttemptConnectionWithRichPressence
    /// and AttemptConnectionToBackupHost.
    /// </summary>
    public static string matchName;

    /// <summary>
    /// Enabled regions sorted by ascending ping, refreshed in OnUpdatedRegionPing;
    /// SetUdpPlatformRegion cycles currentRegionSearchIndex through this list.
    /// </summary>
    private List<Region> regions = new List<Region>();

    private float expandSearchTime = 15;
    private bool checkBestRegion = true;
    /// <summary>
    /// Static events raised as states change, so UI and game code can follow this object without
    /// holding a reference to it.
    /// </summary>
    public static Action<InitializerState> OnInitializerStateChanged;
    public static Action<InitializerState> OnInitializerStateOnRestartChanged;
    public static Action<ConnectionState> OnConnectionStateChanged;
    public static Action<BoltState> OnBoltStateChanged;
    public static Action OnConnectedToSession;
    public static Action<Theme> OnHostMigrationDone;
    public static Action OnGameResuming;
    public static Action OnBoltHasShutDown;
    public static Action OnConnectionTimedOut;
    public static Action OnRichPresenceDenied;
    public static Action<InitBoltState> OnInitBoltStateChanged;
    public static Action resetGame;
    public static Action<BoltRegions.BoltRegion> OnBestRegionChanged;

    /// <summary>
    /// This class writes boltState only through ChangeBoltState, which keeps OnBoltStateChanged in
    /// step with it.
    /// </summary>
    public static BoltState boltState { get; set; }
    public static InitializerState initializerState { get; set; } = InitializerState.SelectMode;
    /// <summary>
    /// Mode that StartBolt launches once a requested shutdown finishes. BoltStartDone resets it to
    /// LocalPlay, and a code join sets JoinServerViaID so that a failed search does not drop to
    /// local play.
    /// </summary>
    private static InitializerState initializerStateOnBoltRestart = InitializerState.None;
    public static ConnectionState connectionState { get; set; } = ConnectionState.NOTCONNECTED;

    // Default region before choosing a new region
    public static BoltRegions.BoltRegion regionCode = BoltRegions.BoltRegion.EUROPE;

    // Best region
    public static BoltRegions.BoltRegion bestRegion = BoltRegions.BoltRegion.RUSSIA;

    /// <summary>
    /// When false, region ping results leave bestRegion as it is, so CreateConfig keeps using the
    /// default or a value set through ChangeBestRegion.
    /// </summary>
    [SerializeField]
    private bool searchForBestRegion = true;

    /// <summary>
    /// Set in Initialize. rewiredPlayer is input player 0, whose cancel and action buttons drive
    /// the quick-join choices.
    /// </summary>
    private Rewired.Player rewiredPlayer;
    private Network_Matchmaking matchMaking;

    [SerializeField] private Network_RegionManager regionManager;

    /// <summary>
    /// Position in regions for the next SetUdpPlatformRegion call; it wraps to 0 at the end and is
    /// reset when local play starts.
    /// </summary>
    private int currentRegionSearchIndex = 0;
    /// <summary>
    /// Set by the code-join entry points before a restart and read in BoltStartDone to pick the
    /// join call.
    /// </summary>
    private IDType connectIDType;

    /// <summary>
    /// Seconds spent in the quick-join state; 0 marks the frame on which the random-session join is
    /// sent. maxTime is the threshold, in seconds, for the long-search prompt and for the host
    /// option.
    /// </summary>
    private float timer = 0;
    private float maxTime = 10;
    /// <summary>
    /// True from the end of BoltStartDone until BoltShutdownBegin. Update does nothing while it is
    /// false, and ShutdownBolt uses it to choose between shutting down first and starting at once.
    /// </summary>
    public static bool Running = false;
    /// <summary>
    /// Identity of this player, renewed in Initialize and sent as connectionID so a migrating host
    /// can recognise returning players.
    /// </summary>
    public static Guid clientID = new Guid();

    private bool client = false;

    /// <summary>
    /// Set when Bolt shuts down on a timeout or a disconnect token reports a player timeout;
    /// OnBoltShutdownDone consumes it to take the timed-out path instead of restarting.
    /// </summary>
    private bool timedOut = false;

    /// <summary>
    /// Limits the region-from-metadata log in Update to one time for the life of this object.
    /// </summary>
    private bool regionGotten = false;

    #region Callbacks
    /// <summary>
    /// Adds or removes the matchmaking handlers as a set. Every subscribe needs a matching call
    /// with false, otherwise the handlers stay attached and run once per subscription.
    /// </summary>
    private void SubscribeToMatchmakingEvents(bool subscribe = true)
    {
        if (subscribe)
        {
            matchMaking.OnSessionCreationSuccess += CreateSessionSuccess;
            matchMaking.OnSessionCreationFailed += CreateSessionFailed;
            matchMaking.OnSessionConnectionSuccess += JoinSessionSuccess;
            matchMaking.OnSessionConnectionFailed += JoinSessionFailed;
            matchMaking.OnSearchForSessionFailed += SearchForSessionFailed;
            matchMaking.OnJoinViaIDFailed += JoinSessionViaIDFailed;
        }
        else
        {
            matchMaking.OnSessionCreationSuccess -= CreateSessionSuccess;
            matchMaking.OnSessionCreationFailed -= CreateSessionFailed;
            matchMaking.OnSessionConnectionSuccess -= JoinSessionSuccess;
            matchMaking.OnSessionConnectionFailed -= JoinSessionFailed;
            matchMaking.OnSearchForSessionFailed -= SearchForSessionFailed;
            matchMaking.OnJoinViaIDFailed -= JoinSessionViaIDFailed;
        }
    }

    /// <summary>
    /// With no region manager assigned, it logs and returns, so the ping handler is simply not
    /// attached.
    /// </summary>
    private void SubscribeToRegionManagerEvents(bool subscribe = true)
    {
        if (regionManager == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.LogError("Region manager is null");
            return;
        }
        if (subscribe)
        {
            regionManager.OnRegionPingUpdated += OnUpdatedRegionPing;
        }
        else
        {
            regionManager.OnRegionPingUpdated -= OnUpdatedRegionPing;
        }
    }

    private void SubscribeToGameManagerEvents(bool subscribe = true)
    {
        if (subscribe)
        {
            GameManager.OnGameResuming += OnGameIsResuming;
        }
        else
        {
            GameManager.OnGameResuming -= OnGameIsResuming;
        }
    }
    #endregion


    /// <summary>
    /// Must run before Update or any start path, because matchMaking, rewiredPlayer, levelManager
    /// and colorMenu are used later without checks. It gives this player a fresh clientID,
    /// initialises the region manager and attaches all three event groups.
    /// </summary>
    public void Initialize()
    {
        clientID = Guid.NewGuid();
        levelManager = FindObjectOfType<LevelManager>();
        colorMenu = FindObjectOfType<ColorMenu>();

        rewiredPlayer = ReInput.players.GetPlayer(0);
        matchMaking = GetComponent<Network_Matchmaking>();

        regionManager.Initialize();

        SubscribeToRegionManagerEvents(true);
        SubscribeToMatchmakingEvents(true);
        SubscribeToGameManagerEvents(true);
    }

    //For classic play
    public void StartGame()
    {
        // Classic play takes the same path as local play, restarting Bolt as a single-player
        // server.
        StartLocalPlay(InitBoltState.OnStartingSinglePlayerServer);
    }

    /// <summary>
    /// Each frame while Running, this dispatches to the state method for initializerState;
    /// HostMigration and the join states do nothing here. The server branch only logs the region
    /// stored in the session metadata, once.
    /// </summary>
    private void Update()
    {
        if (!Running)
            return;
        if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer && BoltNetwork.IsServer && BoltMatchmaking.CurrentMetadata.ContainsKey("region") && regionGotten == false)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log(Time.renderedFrameCount + " Region from meta data: " + (string)BoltMatchmaking.CurrentMetadata["region"]);
            regionGotten = true;
        }

        switch (initializerState)
        {
            case InitializerState.SelectMode:
                State_SelectMode();
                break;
            case InitializerState.QuickJoin:
                State_QuickJoin();
                break;
            case InitializerState.StartServer:
                State_StartServer();
                break;
            case InitializerState.LocalPlay:
                State_LocalPlay();
                break;
            case InitializerState.Started:
                State_Started();
                break;
            case InitializerState.HostMigration:
                break;
        }

        // A change made through ChangeInitializerState has already raised the event and left
        // lastInitializerState at the older value. Such a change therefore also reaches this
        // check, which brings lastInitializerState up to date.
        if (initializerState != lastInitializerState)
        {
            OnInitializerStateChanged?.Invoke(initializerState);
            lastInitializerState = initializerState;
        }
    }

    /// <summary>
    /// Keeps this listener registered across Bolt shutdown and startup, which the restart cycle
    /// depends on: BoltShutdownBegin, OnBoltShutdownDone and the next BoltStartDone all run on this
    /// same object.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    /// <summary>
    /// Launches Bolt in the given mode and does nothing while either this class or Bolt reports
    /// running. Server and quick-join starts use the best region. Code joins, backup-host joins and
    /// host-migration servers keep the current regionCode, which for a code join comes from the ID.
    /// The mode is recorded in initializerState, where BoltStartDone reads it to decide which join
    /// to make.
    /// </summary>
    public void StartBolt(InitializerState state)
    {
        if (Running || BoltNetwork.IsRunning)
            return;
        switch (state)
        {
            case InitializerState.StartServer:
                StartServer(false);
                break;
            case InitializerState.HostMigration:
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HOSTMIGRATION))
                    Debug.Log("<color=red>Starting server for HOST MIGRATION</color>");
                StartServer(true);
                break;
            case InitializerState.QuickJoin:
                StartClient(false);
                break;
            case InitializerState.JoinServerViaID:

                ChangeBoltState(BoltState.StartingClient);
                StartClient(true);
                break;
            case InitializerState.JoinBackupHost:
                ChangeBoltState(BoltState.StartingClient);
                Debug.Log("Attempting to connect to backup host (region(" + regionCode + ")");
                StartClient(true);
                break;
            case InitializerState.LocalPlay:
                ChangeBoltState(BoltState.StartingSinglePlayer);
                // When Bolt is still running the launch is skipped, but the state changes still
                // apply.
                if (!BoltNetwork.IsRunning)
                {
                    OnInitBoltStateChanged?.Invoke(InitBoltState.OnStartingSinglePlayerServer);
                    BoltLauncher.StartSinglePlayer();
                }
                // Local play makes any later region search start again from the first, lowest-ping
                // region.
                currentRegionSearchIndex = 0;
                break;
        }
        ChangeInitializerState(state);

    }

    /// <summary>
    /// Code and backup-host joins pass true, so the config keeps the regionCode taken from the ID
    /// instead of replacing it with bestRegion.
    /// </summary>
    private void StartClient(bool startViaID)
    {
        BoltConfig config = null;
        if (startViaID)
        {
            config = CreateConfig(false);
        }
        else
        {
            config = CreateConfig();
        }

        BoltLauncher.StartClient(config);
    }

    /// <summary>
    /// A migrating host keeps the current regionCode rather than switching to bestRegion, staying
    /// in the region the room already lived in.
    /// </summary>
    private void StartServer(bool hostMigrating)
    {
        BoltConfig config = null;
        if (hostMigrating)
        {
            config = CreateConfig(false);
        }
        else
        {
            config = CreateConfig();
        }

        BoltLauncher.StartServer(config);
    }

    public override void BoltStartFailed()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=red>Bolt Start Failed!</color>");
    }

    /// <summary>
    /// Copies the Bolt runtime config, applies the simulation values and points the UDP platform at
    /// regionCode before returning. With useBestRegion, regionCode is first overwritten with
    /// bestRegion, so the region switch is a side effect that the launch relies on.
    /// </summary>
    private BoltConfig CreateConfig(bool useBestRegion = true)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("Create config - use myBestRegion: " + useBestRegion.ToString());

        BoltConfig config = BoltRuntimeSettings.instance.GetConfigCopy();

        if (simulatedPing.Variable > 0 || simulatedPacketLoss.Variable > 0)
        {
            config.useNetworkSimulation = true;
        }
        config.simulatedPingMean = simulatedPing.Variable * 2;
        config.simulatedLoss = simulatedPacketLoss.Variable;

        if (useBestRegion)
        {
            regionCode = bestRegion;
        }
        ChangeRegion(BoltRegions.GetRegionCode(regionCode));

        return config;
    }

    /// <summary>
    /// Switches region and advances the search index round-robin; with three regions the index goes
    /// 0, 1, 2, 0.
    /// </summary>
    private void SetUdpPlatformRegion(string regionCode)
    {
        ChangeRegion(regionCode);
        currentRegionSearchIndex++;
        if (currentRegionSearchIndex >= regions.Count)
            currentRegionSearchIndex = 0;
    }

    /// <summary>
    /// Replaces Bolt's UDP platform with a Photon platform for the region code, copying app id,
    /// punch-through and room timings from the runtime settings. CreateConfig calls it before
    /// BoltLauncher starts, so the launch uses the new region.
    /// </summary>
    private static void ChangeRegion(string regionCode)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING))
            Debug.Log("Entering region: " + regionCode);

        PhotonRegion region = PhotonRegion.GetRegion(regionCode);

        BoltRuntimeSettings settings = BoltRuntimeSettings.instance;

        BoltLauncher.SetUdpPlatform(new PhotonPlatform(new PhotonPlatformConfig()
        {
            AppId = settings.photonAppId,
            Region = region,
            UsePunchThrough = settings.photonUsePunch,
            RoomUpdateRate = settings.RoomUpdateRate,
            RoomCreateTimeout = settings.RoomCreateTimeout,
            RoomJoinTimeout = settings.RoomJoinTimeout
        }));
    }

    /// <summary>
    /// Handles a finished region ping pass. bestRegion follows Photon's best region only when
    /// searchForBestRegion is on, but the region master connection goes to Photon's best region
    /// either way.
    /// </summary>
    private void OnUpdatedRegionPing(RegionHandler regionHandler)
    {
        if (searchForBestRegion)
        {
            bestRegion = BoltRegions.ConvertFromPhotonRegion(regionHandler.BestRegion);
        }

        regionManager.ConnectToRegionMaster(regionHandler.BestRegion.Code);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("My best region is: " + bestRegion);

        regions = regionHandler.EnabledRegions;
        // Sorted ascending, so index 0 is the fastest region and the round-robin search starts
        // there.
        regions = regions.OrderBy(x => x.Ping).ToList();
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("<color=magenta>Regions sorted by ping</color>");
            foreach (var region in regions)
            {
                Debug.Log(region.Code + ", " + region.Ping + "ms");
            }
        }
    }

    private void ResetRegionSearchInfo()
    {
        currentRegionSearchIndex = 0;
    }

    /// <summary>
    /// Draws a five-digit room number with a cryptographic generator. range is 89999, and limit is
    /// the largest multiple of range not above uint.MaxValue, so redrawing any value at or above it
    /// keeps value % range uniform. The result lies between 10000 and 99998.
    /// </summary>
    private static int NewRoomNumber()
    {
        const uint range = 99999 - 10000;
        uint limit = uint.MaxValue - (uint.MaxValue % range);
        byte[] bytes = new byte[4];
        uint value;
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            do
            {
                rng.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
        }
        return 10000 + (int)(value % range);
    }

    /// <summary>
    /// Creates serverInfo only once. If it already exists, the id passed in is ignored and the
    /// existing properties stay. The keys are the room id and the player's nickname.
    /// </summary>
    private void InitServerInfo(string id = "0")
    {
        if (serverInfo != null) return;

        serverInfo = new PhotonRoomProperties();
        serverInfo.AddRoomProperty("id", id, true);
        serverInfo.AddRoomProperty("n", UserInfoManager.GetNickname(), true);
    }

    /// <summary>
    /// Builds a fresh join token. For a code join the password is the code itself, which the host's
    /// ConnectRequest compares with its room id when the room is not open.
    /// </summary>
    private void InitConnectionInfo(string password = "")
    {
        currentConnectionInfo = new ProtocolTokens.ConnectionInfo();
        currentConnectionInfo.password = password;
        currentConnectionInfo.nickname = UserInfoManager.GetNickname();
        currentConnectionInfo.connectionID = clientID;
        currentConnectionInfo.colorKey = ColorMenu.localPlayerColorKey;

        currentConnectionInfo.version = Application.version;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
            Debug.Log("Init Connection Info, colorIndex: " + ColorMenu.localPlayerColorKey);
    }

    //For quickJoin play
    public void QuickJoin(bool shutdown = true)
    {
        // With shutdown false only the mode changes and Bolt is not relaunched; State_QuickJoin
        // still waits until boltState is RunningClient before sending anything.
        if (shutdown)
        {
            ShutdownBolt(InitializerState.QuickJoin);
        }
        else
        {
            ChangeInitializerState(InitializerState.QuickJoin);
        }
        // Resetting timer makes the next State_QuickJoin send the random-session join again and
        // restarts the long-search countdown.
        timer = 0;
        ChangeBoltState(BoltState.StartingClient);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnEnterQuickJoin);
    }

    //For Host Online play
    public void CreateServer()
    {
        // BoltStartDone reads the StartingOnlineServer state set here to finish the launch as an
        // online server and create the session.
        ShutdownBolt(InitializerState.StartServer);
        ChangeBoltState(BoltState.StartingOnlineServer);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnStartingOnlineServer);
    }

    public void StartBackupHost()
    {
        // Restarts this peer as the new host during migration. StartBolt turns HostMigration into
        // a server on the current region, and BoltStartDone keeps the existing room id and host
        // string for that server.
        ShutdownBolt(InitializerState.HostMigration);
        ChangeBoltState(BoltState.StartingOnlineServer);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnMigratingToBackupHost);
    }

    //For Join via ID play
    public void JoinServerViaID()
    {
        // Restarts as a client in JoinServerViaID mode; BoltStartDone sends the join itself, using
        // connectID or matchName according to connectIDType.
        ShutdownBolt(InitializerState.JoinServerViaID);
        ChangeBoltState(BoltState.StartingClient);
    }

    //For Local play
    public void StartLocalPlay(InitBoltState state = InitBoltState.OnStartingSinglePlayerServer)
    {
        // Restarts Bolt in single-player. The state argument only picks which progress step
        // listeners see, such as OnConnectionFailed after a failed join.
        ShutdownBolt(InitializerState.LocalPlay);
        ChangeBoltState(BoltState.StartingSinglePlayer);
        OnInitBoltStateChanged?.Invoke(state);
    }

    /// <summary>
    /// Central restart path. While running, it records the next mode and asks Bolt to shut down,
    /// and OnBoltShutdownDone then starts that mode. When not running it starts the mode at once,
    /// and StartBolt returns early if Bolt itself is still up.
    /// </summary>
    private void ShutdownBolt(InitializerState restartState)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("Shuting down bolt with InitializerState: " + restartState);
        if (Running)
        {
            Running = false;
            ChangeInitializerStateOnRestart(restartState);
            BoltLauncher.Shutdown();
        }
        else
        {
            StartBolt(restartState);
        }
    }

    /// <summary>
    /// Sets the region used by later server and quick-join launches, then notifies listeners.
    /// </summary>
    public static void ChangeBestRegion(BoltRegions.BoltRegion newRegion)
    {
        bestRegion = newRegion;
        OnBestRegionChanged?.Invoke(bestRegion);
    }

    /// <summary>
    /// A repeat of the current state is ignored, so the event fires only on a real change.
    /// </summary>
    private void ChangeInitializerState(InitializerState newState)
    {
        if (newState != initializerState)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("<color=green>Change initializer state: " + newState.ToString() + "</color>");
            lastInitializerState = initializerState;
            initializerState = newState;
            OnInitializerStateChanged?.Invoke(initializerState);
        }
    }

    /// <summary>
    /// Records the mode OnBoltShutdownDone should launch, without shutting anything down.
    /// </summary>
    private void ChangeInitializerStateOnRestart(InitializerState nextState)
    {
        initializerStateOnBoltRestart = nextState;
        OnInitializerStateOnRestartChanged?.Invoke(nextState);
    }

    private void ChangeBoltState(BoltState newBoltState)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=green>new Bolt State:</color> " + newBoltState);
        boltState = newBoltState;
        OnBoltStateChanged?.Invoke(boltState);
    }

    public void State_SelectMode()
    {
        ChangeInitializerState(InitializerState.SelectMode);
    }

    /// <summary>
    /// A host-migration server stays in StartServer until migration ends, then moves to Started.
    /// </summary>
    private void State_StartServer()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=magenta>Starting Server</color>");
        if (!Network_HostMigration.hostMigrationOngoing)
            ChangeInitializerState(InitializerState.Started);
    }

    private void State_LocalPlay()
    {
        ChangeInitializerState(InitializerState.Started);

        Network_RegionManager regionManager = GetComponent<Network_RegionManager>();

    }

    private IEnumerator CheckPing()
    {
        yield return new WaitForSeconds(0.1f);
    }

    private void State_Started()
    {
    }

    /// <summary>
    /// Runs each frame in QuickJoin mode. Nothing happens until BoltStartDone has made this a
    /// running client. On the first such frame timer is still 0, so the join is sent once per
    /// quick-join attempt.
    /// </summary>
    private void State_QuickJoin()
    {
        if (boltState != BoltState.RunningClient)
            return;
        if (timer == 0)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("Start Quick Join");
            InitServerInfo();
            InitConnectionInfo();
            matchMaking.JoinRandomSession("", currentConnectionInfo);
        }

        // Repeated every frame; ChangeConnectionState only notifies on the first call.
        ChangeConnectionState(ConnectionState.ATTEMPTING_TO_CONNECT);

        if(Running)
        {
            // True on just the frame that crosses maxTime. With timer 9.98 and a frame of 0.03,
            // 9.98 < 10 and 10.01 >= 10, so the prompt fires once.
            if (timer < maxTime && timer + Time.deltaTime >= maxTime)
            {
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnQuickJoinTakingLong);
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                    Debug.Log("<color=red>Finding a session is taking longer than usual, would you like to start your own server?</color>");
            }
            // Cancel drops to local play at any time. The host option is taken only after maxTime
            // has passed, the same point at which the prompt was shown.
            if (rewiredPlayer.GetButtonDown(RewiredInputStrings.onlineCancel))
            {
                ChangeBoltState(BoltState.StartingSinglePlayer);
                ShutdownBolt(InitializerState.LocalPlay);
                ChangeInitializerStateOnRestart(InitializerState.LocalPlay);
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnStartingSinglePlayerServer);
            }
            else if (timer > maxTime && rewiredPlayer.GetButtonDown(RewiredInputStrings.onlineAction))
            {
                ChangeBoltState(BoltState.StartingOnlineServer);
                ShutdownBolt(InitializerState.StartServer);
                ChangeInitializerStateOnRestart(InitializerState.StartServer);
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnStartingOnlineServer);
            }
        }

        timer += Time.deltaTime;
    }

    /// <summary>
    /// Always stores the new value but raises the event only on a change, so the repeated calls
    /// from State_QuickJoin produce one notification.
    /// </summary>
    private void ChangeConnectionState(ConnectionState newConnectionState)
    {
        connectionState = newConnectionState;
        if (connectionState != lastConnectionState)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("<color=green>Change connection state: " + newConnectionState.ToString() + "</color>");
            OnConnectionStateChanged?.Invoke(connectionState);
            lastConnectionState = connectionState;
        }
    }

    public void WaitingToJoinGame()
    {
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnWaitingToJoinGame);
    }

    /// <summary>
    /// Reports the client ready and, through DisableFader, tells initializer listeners the state is
    /// Started.
    /// </summary>
    public void StopWaitingToJoinGameUI()
    {
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnClientConnectedAndReady);
        DisableFader();
    }

    /// <summary>
    /// Waits two seconds, starts the lobby transition on the level manager, then marks this peer as
    /// a running online server and ready.
    /// </summary>
    private IEnumerator DelayedExitToLobby()
    {
        yield return new WaitForSeconds(2.0f);
        levelManager.StartCoroutine(levelManager.LobbyTransition(Theme.WINLOBBY, false));
        ChangeInitializerState(InitializerState.Started);
        ChangeBoltState(BoltState.RunningOnlineServer);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnClientConnectedAndReady);
    }

    /// <summary>
    /// Returns everyone to the lobby after migration; when the game is already in the lobby, the
    /// connection is marked connected first.
    /// </summary>
    public void ResetToLobbyAfterHostMigration()
    {
        if (LevelManager.InLobby())
        {
            ChangeConnectionState(ConnectionState.CONNECTED);
        }
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnMigratingToBackupHost);
        StartCoroutine(DelayedExitToLobby());
    }

    /// <summary>
    /// Finishes migration on the new host once all players are back. The room is made open and
    /// visible again, after BoltStartDone hid it from the lobby list, and the change is pushed to
    /// Photon. boltState passes through StartingOnlineServer before RunningOnlineServer, so
    /// listeners see both.
    /// </summary>
    public void AllClientsReconnected(Theme themeBeforeHostMigration)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=magenta>Done Migrating Host</color>");
        ChangeBoltState(BoltState.StartingOnlineServer);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnResumeAfterMigrating);
        OnHostMigrationDone?.Invoke(themeBeforeHostMigration);
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=cyan>AllClientsReconnected, InLobby = true</color>");
        SetRoomVisibility(true, true);
        UpdatePhotonRoomInfo();
        ChangeInitializerState(InitializerState.Started);
        ChangeBoltState(BoltState.RunningOnlineServer);

    }

    /// <summary>
    /// Only a running server pushes room properties; on clients this does nothing.
    /// </summary>
    private void UpdatePhotonRoomInfo()
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            matchMaking.UpdateSession(serverInfo);
        }
    }

    /// <summary>
    /// Changes only the local serverInfo flags; UpdatePhotonRoomInfo must follow for Photon to see
    /// them.
    /// </summary>
    private static void SetRoomVisibility(bool open, bool visible)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HOSTMIGRATION))
            Debug.Log("SetRoomVisibility open(" + open.ToString() + ") Visible(" + visible.ToString() + ")");
        serverInfo.IsOpen = open;
        serverInfo.IsVisible = visible;
    }

    /// <summary>
    /// Clients receive this event when the host runs OnGameIsResuming.
    /// </summary>
    public override void OnEvent(ResumeGameEvent evnt)
    {
        ResumeGameAfterHostMigration();
    }

    /// <summary>
    /// Reports Started to listeners without changing initializerState.
    /// </summary>
    public void DisableFader()
    {
        OnInitializerStateChanged.Invoke(InitializerState.Started);
    }

    public void ClientDoneMigrating()
    {
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnResumeAfterMigrating);
    }

    /// <summary>
    /// Clears the migration flag and invokes GameManager.OnGameResuming, which reaches
    /// OnGameIsResuming here through the subscription made in Initialize; on a client that path
    /// only reports ready. The room update reaches Photon only on a server, since
    /// UpdatePhotonRoomInfo checks for it.
    /// </summary>
    public void ResumeGameAfterHostMigration()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HOSTMIGRATION))
            Debug.Log("<color=yellow>ResumeGameAfterHostMigration</color>");
        Network_HostMigration.hostMigrationOngoing = false;
        GameManager.OnGameResuming?.Invoke();
        SetRoomVisibility(true, true);
        UpdatePhotonRoomInfo();
        ChangeBoltState(BoltState.RunningOnlineServer);
        ChangeConnectionState(ConnectionState.CONNECTED);
        ChangeInitializerState(InitializerState.Started);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnClientConnectedAndReady);
    }

    /// <summary>
    /// The host sends ResumeGameEvent reliably and in order to all clients, whose OnEvent then runs
    /// ResumeGameAfterHostMigration. On the client side this method only clears the migration flag
    /// and reports ready.
    /// </summary>
    public void OnGameIsResuming()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HOSTMIGRATION))
            Debug.Log("<color=magenta>OnGameResumingAfterHostMigration</color>");
        if (BoltNetwork.IsServer)
        {
            ResumeGameEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered).Send();
            Network_HostMigration.hostMigrationOngoing = false;
            OnGameResuming?.Invoke();
            ChangeBoltState(BoltState.RunningOnlineServer);
            ChangeInitializerState(InitializerState.Started);
            OnInitBoltStateChanged?.Invoke(InitBoltState.OnClientConnectedAndReady);
        }
        else if (BoltNetwork.IsClient)
        {
            Network_HostMigration.hostMigrationOngoing = false;
            OnInitBoltStateChanged?.Invoke(InitBoltState.OnClientConnectedAndReady);
        }

    }

    /// <summary>
    /// Prepares this client to follow a new host. matchName takes the new host's id and the restart
    /// mode becomes JoinBackupHost, but nothing shuts down here. When Bolt later shuts down,
    /// OnBoltShutdownDone waits two seconds and starts a client, and BoltStartDone joins matchName
    /// by name. Because BoltStartDone resets the restart mode, this has to run after start and
    /// before the shutdown.
    /// </summary>
    public void AttemptConnectionToBackupHost(string id)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HOSTMIGRATION))
            Debug.Log("Joining new host with ID " + serverInfo["host"]);
        Debug.Log("AttemptConnectionToBackupHost with ID " + id);
        matchName = id;
        ChangeInitializerStateOnRestart(InitializerState.JoinBackupHost);
        ChangeBoltState(BoltState.StartingClient);
        ChangeInitializerState(InitializerState.HostMigration);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnHostLeftTheGame);
    }

    /// <summary>
    /// Joins from a presence invite, allowed only while running single-player in the lobby;
    /// otherwise listeners get OnRichPresenceDenied. The region comes from the id. A non-client
    /// restarts in JoinServerViaID mode with MATCHNAME, so BoltStartDone joins by name; a running
    /// client joins straight away.
    /// </summary>
    public void AttemptConnectionWithRichPressence(string id)
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer && LevelManager.InLobby())
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("Attempt Connect with rich pressence");
            regionCode = BoltRegions.GetRegionFromID(id);
            matchName = id;
            ChangeConnectionState(ConnectionState.ATTEMPTING_TO_CONNECT);
            if (boltState != BoltState.RunningClient)
            {
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnEnterIDJoin);
                ChangeBoltState(BoltState.StartingClient);
                ShutdownBolt(InitializerState.JoinServerViaID);
                connectIDType = IDType.MATCHNAME;
            }
            else
            {
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnAttemptingIDJoin);
                State_AttemptJoinServerViaRichPressence(matchName);
                ChangeInitializerState(InitializerState.AttemptJoinServerViaID);
            }
        }
        else
        {
            OnRichPresenceDenied?.Invoke();
        }
    }

    /// <summary>
    /// Same flow for a typed code, without the lobby check. connectID holds the code, and NUMBERS
    /// makes BoltStartDone join by ID after the restart; a running client joins at once.
    /// </summary>
    public void AttemptConnectionWithID(string id)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("Attempt Connect with ID");
        regionCode = BoltRegions.GetRegionFromID(id);
        connectID = id;
        ChangeConnectionState(ConnectionState.ATTEMPTING_TO_CONNECT);
        if (boltState != BoltState.RunningClient)
        {
            connectIDType = IDType.NUMBERS;
            OnInitBoltStateChanged?.Invoke(InitBoltState.OnEnterIDJoin);
            ChangeBoltState(BoltState.StartingClient);
            ShutdownBolt(InitializerState.JoinServerViaID);
        }
        else
        {
            OnInitBoltStateChanged?.Invoke(InitBoltState.OnAttemptingIDJoin);
            State_AttemptJoinServerViaID(connectID);
            ChangeInitializerState(InitializerState.AttemptJoinServerViaID);
        }
    }

    /// <summary>
    /// Joins by match name with a token whose password is empty.
    /// </summary>
    private void State_AttemptJoinServerViaRichPressence(string id)
    {
        InitServerInfo();
        InitConnectionInfo();
        matchMaking.JoinSessionViaMatchName(id, currentConnectionInfo);
    }

    /// <summary>
    /// Joins by room code and sends the code as password, so a host whose room is closed still
    /// admits the player in ConnectRequest. Setting the restart mode to JoinServerViaID keeps
    /// SearchForSessionFailed from switching to local play; a failure is then reported through
    /// JoinSessionViaIDFailed.
    /// </summary>
    private void State_AttemptJoinServerViaID(string id)
    {
        InitServerInfo(id);
        InitConnectionInfo(id);
        ChangeInitializerStateOnRestart(InitializerState.JoinServerViaID);
        matchMaking.JoinSessionViaID(id, currentConnectionInfo);
    }

    private void CreateSessionSuccess(string str)
    {
    }

    /// <summary>
    /// A host that cannot create its session falls back to local play.
    /// </summary>
    private void CreateSessionFailed()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=red>Create Session Failed</color>");
        StartLocalPlay();
    }

    /// <summary>
    /// Copies the joined room's id and open flags into serverInfo. The id copy is wrapped in a
    /// catch for a session whose properties are null. During host migration the ready step is left
    /// to the migration flow.
    /// </summary>
    private void JoinSessionSuccess(PhotonSession session, IProtocolToken token)
    {
        PhotonSession photonSession = (PhotonSession)BoltMatchmaking.CurrentSession;


        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING))
        {
            if (photonSession.Properties != null)
            {
                Debug.Log("Session properties");
                foreach (DictionaryEntry entry in photonSession.Properties)
                {
                    Debug.Log("Key: " + entry.Key + ", Value: " + entry.Value);
                }
            }
            else
            {
                Debug.Log("No Session Properties to get");

            }
        }

        try
        {
            serverInfo["id"] = photonSession.Properties["id"];
        }
        catch (NullReferenceException)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.LogError("Failed to get RoomProperty Room-ID from session");
        }

        serverInfo.IsOpen = photonSession.IsOpen;
        serverInfo.IsVisible = photonSession.IsVisible;
        serverInfo["open"] = photonSession.Properties["open"];

        OnConnectedToSession?.Invoke();

        if (!Network_HostMigration.hostMigrationOngoing)
            OnInitBoltStateChanged?.Invoke(InitBoltState.OnClientConnectedAndReady);
    }

    /// <summary>
    /// A failed join marks the connection failed and restarts in local play, and listeners are told
    /// OnConnectionFailed.
    /// </summary>
    private void JoinSessionFailed(IProtocolToken token)
    {
        ChangeConnectionState(ConnectionState.CONNECTION_FAILED);
        StartLocalPlay(InitBoltState.OnConnectionFailed);
    }

    private void SearchForSessionFailed()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING))
            Debug.LogError("Failed searching for session");
        // A code join keeps Bolt running so the player can retry; other searches fall back to
        // local play.
        if (initializerStateOnBoltRestart != InitializerState.JoinServerViaID)
            StartLocalPlay();
    }

    /// <summary>
    /// Reports the failure without restarting, so the client stays up; a later
    /// AttemptConnectionWithID then joins directly because boltState is RunningClient.
    /// </summary>
    public void JoinSessionViaIDFailed()
    {
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnConnectionViaIDFailed);
        ChangeConnectionState(ConnectionState.CONNECTION_FAILED);
    }

    #region bolt callbacks

    /// <summary>
    /// Registers every token type before Bolt can send one; peers need the same list for tokens to
    /// deserialize.
    /// </summary>
    public override void BoltStartBegin()
    {
        BoltNetwork.RegisterTokenClass<ProtocolTokens.ConnectionInfo>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.ServerInfo>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.LoadingObjectInfo>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.TankSettings>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.TankControlGainedToken>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.ByteArrayToken>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.GeneralEntity>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.ConnectedClient>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.ControlledMissileSettings>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.CustomDisconnectReason>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.VehicleToken>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.OrbitalStrikeSeeds>();
        BoltNetwork.RegisterTokenClass<ProtocolTokens.IonCannonSettings>();
        BoltNetwork.RegisterTokenClass<PhotonRoomProperties>();
    }

    /// <summary>
    /// Finishes each launch. Clients and single-player connect the region manager to regionCode. A
    /// server builds or refreshes serverInfo and creates its session, then boltState is promoted
    /// and Running is set last.
    /// </summary>
    public override void BoltStartDone()
    {
        if (BoltNetwork.IsClient || BoltNetwork.IsSinglePlayer)
        {
            regionManager.ConnectToNewRegion(BoltRegions.GetRegionCode(regionCode));
        }
        if (!BoltNetwork.IsSinglePlayer && BoltNetwork.IsServer)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("Creating session");
            // First server in this process: the room id is a random five-digit number combined
            // with the region, host is the region number followed by a new Guid, and the room
            // starts not marked open but visible.
            if (serverInfo == null)
            {
                serverInfo = new PhotonRoomProperties();
                int id = NewRoomNumber();
                id = BoltRegions.AddRegionIDToNumber(id, regionCode);
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                    Debug.Log("Room ID: " + id);
                if (serverInfo.AddRoomProperty("id", id, true))
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                        Debug.Log("Added room property, id: " + serverInfo.CustomRoomProperties["id"].ToString());
                }
                else
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                        Debug.LogError("Failed to add room property");
                }

                //sets a unique host id
                serverInfo.AddRoomProperty("host", BoltRegions.GetRegionCodeAsNumber(regionCode) + Guid.NewGuid().ToString(), true);

                serverInfo.AddRoomProperty("open", false, true);
                SetRoomVisibility(true, true);

            }
            else
            {
                // A fresh, non-migrating server gets a new id and host. When AddRoomProperty
                // returns false for host, the existing key is set instead.
                if (!Network_HostMigration.hostMigrationOngoing)
                {
                    //reset the info
                    int id = NewRoomNumber();
                    id = BoltRegions.AddRegionIDToNumber(id, regionCode);
                    serverInfo["id"] = id;
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                        Debug.Log("<color=yellow> Setting new server info</color>");
                    serverInfo["open"] = false;
                    SetRoomVisibility(true, true);
                    string strHost = BoltRegions.GetRegionCodeAsNumber(regionCode) + Guid.NewGuid().ToString();
                    if (!serverInfo.AddRoomProperty("host", strHost, true))
                    {
                        serverInfo["host"] = strHost;
                    }
                }
            }
            // A migrating host keeps the old id and host but stays out of the lobby list until
            // AllClientsReconnected makes it visible.
            if (Network_HostMigration.hostMigrationOngoing)
            {
                //don't be listed in the photon lobby
                SetRoomVisibility(true, false);
            }

            // The session is created under the host string stored in serverInfo.
            matchMaking.CreateSession(serverInfo["host"].ToString(), serverInfo);
        }
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("BoltStartDone - BoltState: " + boltState.ToString());
        // Resets the fallback so that a shutdown nobody asked for restarts in local play; a code
        // join below sets its own.
        ChangeInitializerStateOnRestart(InitializerState.LocalPlay);
        // Promotes the Starting state set around the launch. A client then continues the flow
        // chosen by initializerState, and a host-migration server stays in StartingOnlineServer
        // until AllClientsReconnected.
        switch (boltState)
        {
            case BoltState.StartingClient:
                ChangeBoltState(BoltState.RunningClient);
                if (initializerState == InitializerState.JoinServerViaID)
                {
                    if (connectIDType == IDType.NUMBERS)
                        State_AttemptJoinServerViaID(connectID);
                    else if (connectIDType == IDType.MATCHNAME)
                        State_AttemptJoinServerViaRichPressence(matchName);
                    ChangeInitializerState(InitializerState.AttemptJoinServerViaID);
                }
                else if (initializerState == InitializerState.QuickJoin)
                {
                    OnInitBoltStateChanged?.Invoke(InitBoltState.OnSearchingForMatch);
                }
                else if (initializerState == InitializerState.JoinBackupHost)
                {
                    OnInitBoltStateChanged?.Invoke(InitBoltState.OnMigratingToBackupHost);
                    State_AttemptJoinServerViaRichPressence(matchName);
                }
                break;
            case BoltState.StartingOnlineServer:
                if (!Network_HostMigration.hostMigrationOngoing)
                {
                    ChangeBoltState(BoltState.RunningOnlineServer);
                    OnInitBoltStateChanged?.Invoke(InitBoltState.OnRunningOnlineServer);
                }
                // The host's room code is copied to the system clipboard so it can be shared.
                GUIUtility.systemCopyBuffer = serverInfo.CustomRoomProperties["id"].ToString();

                break;
            case BoltState.StartingSinglePlayer:
                ChangeBoltState(BoltState.RunningSinglePlayer);
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnRunningSinglePlayerServer);
                break;
        }

        // Set only now, so Update and ShutdownBolt treat Bolt as running once the session work
        // above is done.
        Running = true;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=green>BoltStartDone</color>");
    }

    /// <summary>
    /// A Timeout reason flags timedOut for OnBoltShutdownDone. Running drops at once, so Update
    /// stops and any ShutdownBolt call made before shutdown finishes starts directly instead of
    /// shutting down again.
    /// </summary>
    public override void BoltShutdownBegin(AddCallback registerDoneCallback, UdpConnectionDisconnectReason disconnectReason)
    {
        if (disconnectReason == UdpConnectionDisconnectReason.Timeout)
        {
            timedOut = true;
        }
        Running = false;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=yellow>BoltShutdownBegin " + disconnectReason.ToString() + "</color>");
        registerDoneCallback.Invoke(OnBoltShutdownDone);
    }

    /// <summary>
    /// Runs when shutdown has completed. After resetting used colours it takes one of three paths:
    /// a timeout goes to ClientTimedOut without restarting here, a backup-host join restarts after
    /// two seconds, and anything else restarts in the stored mode.
    /// </summary>
    void OnBoltShutdownDone()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("<color=green>Bolt was successfully shutdown</color>");
            Debug.Log("ColorMenu.localPlayerColorKey: " + ColorMenu.localPlayerColorKey);
        }
        OnBoltHasShutDown?.Invoke();
        colorMenu.ResetUsedMaterials();
        if (timedOut)
        {
            timedOut = false;
            matchMaking.JoinedSession = false;
            StartCoroutine(ClientTimedOut());
            return;
        }
        if (initializerStateOnBoltRestart == InitializerState.JoinBackupHost)
        {
            StartCoroutine(DelayedBoltStartup());
            return;
        }

        StartBolt(initializerStateOnBoltRestart);

    }

    /// <summary>
    /// Sets LocalPlay as the next mode and the single-player Bolt state, tells listeners about the
    /// timeout, and after two seconds raises OnConnectionTimedOut.
    /// </summary>
    IEnumerator ClientTimedOut()
    {
        initializerStateOnBoltRestart = InitializerState.LocalPlay;
        ChangeBoltState(BoltState.StartingSinglePlayer);
        OnInitBoltStateChanged?.Invoke(InitBoltState.OnTimedOut);
        yield return new WaitForSeconds(2f);
        OnConnectionTimedOut?.Invoke();
    }

    /// <summary>
    /// Uses the restart mode as stored when the two-second wait ends, so a change made during the
    /// wait takes effect.
    /// </summary>
    IEnumerator DelayedBoltStartup()
    {
        yield return new WaitForSeconds(2f);
        StartBolt(initializerStateOnBoltRestart);
    }

    /// <summary>
    /// Reads the reason from the disconnect token. No token, or a token of another type whose cast
    /// fails, leaves LOST_CONNECTION_TO_SERVER. A kicked or timed-out client that is still running
    /// restarts in local play. On a timeout, timedOut is already set, so OnBoltShutdownDone takes
    /// the timed-out path.
    /// </summary>
    public override void Disconnected(BoltConnection connection)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("Disconnected");
        ProtocolTokens.CustomDisconnectReason token = null;
        DisconnectReason disconnectReason = DisconnectReason.LOST_CONNECTION_TO_SERVER;

        try
        {
            token = (ProtocolTokens.CustomDisconnectReason)connection.DisconnectToken;
            if (token != null)
            {
                disconnectReason = (DisconnectReason)token.reason;
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                    Debug.Log("DC reason: " + (DisconnectReason)token.reason);
            }
        }
        catch (InvalidCastException) { }
        if (disconnectReason == DisconnectReason.PLAYER_CONNECTION_TIMEOUT)
        {
            timedOut = true;
        }
        // Every disconnect clears JoinedSession, whatever the reason.
        matchMaking.JoinedSession = false;
        if (disconnectReason == DisconnectReason.KICKED_BY_HOST || disconnectReason == DisconnectReason.PLAYER_CONNECTION_TIMEOUT)
        {
            if (Running && BoltNetwork.IsRunning)
            {
                if (BoltNetwork.IsClient)
                {
                    StartLocalPlay(InitBoltState.OnStartingSinglePlayerServer);
                }
            }
        }
    }

    public override void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=red>CONNECTION FAILED</color>");
    }

    /// <summary>
    /// Only logs the reason carried by a refusal token; tokens of other types are ignored.
    /// </summary>
    public void CheckDisconnectReason(IProtocolToken token)
    {
        if (token != null)
        {
            try
            {
                ProtocolTokens.CustomDisconnectReason disconnectReason = (ProtocolTokens.CustomDisconnectReason)token;
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                    Debug.Log("Reason: " + (DisconnectReason)disconnectReason.reason);
            }
            catch (InvalidCastException) { }

        }
    }

    /// <summary>
    /// On the host, a new connection outside migration moves the state to Started. On a client, a
    /// reconnect during migration reports resuming and leaves initializerState unchanged, while a
    /// normal join enters the match.
    /// </summary>
    public override void Connected(BoltConnection connection)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("*Client Connected -> Creating Client");

        if (BoltNetwork.IsServer)
        {
            if (!Network_HostMigration.hostMigrationOngoing)
            {
                ChangeInitializerState(InitializerState.Started);
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnClientConnectedAndReady);
            }
        }
        else if (BoltNetwork.IsClient)
        {
            if (initializerState == InitializerState.JoinBackupHost || Network_HostMigration.hostMigrationOngoing)
            {
                //resume the game after the new host is running
                ChangeConnectionState(ConnectionState.CONNECTED);
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnResumeAfterMigrating);
            }
            else
            {
                ChangeInitializerState(InitializerState.Started);
                ChangeConnectionState(ConnectionState.CONNECTED);
                OnInitBoltStateChanged?.Invoke(InitBoltState.OnEnterMatch);
            }
        }

        // Entries are appended once per connection, so after three connections each list holds
        // three values in connection order.
        ConnectionPings.Add(connection.PingNetwork);
        connectionFrameDifference.Add(connection.RemoteFrame);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("<color=magenta>Ping: </color>" + connection.PingNetwork);
            Debug.Log("<color=magenta>Frame Difference: </color>" + connection.RemoteFrame);
        }
    }

    public override void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("<color=red>Connection REFUSED</color>");
        CheckDisconnectReason(token);
    }

    /// <summary>
    /// Admission checks run in order: a missing token is refused, then the nickname blacklist and
    /// the game version are checked. An open room accepts anyone left. A closed room accepts a
    /// player known to the migration by connectionID, or a token whose password equals the room id
    /// as text, and refuses the rest.
    /// </summary>
    public override void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token)
    {
        if (token == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("No Token attached in Connect Request");
            BoltNetwork.Refuse(endpoint);
            return;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("Incoming connection, Session.IsOpen: " + serverInfo.IsOpen);

        var incomingClientToken = (ProtocolTokens.ConnectionInfo)token;

        //blacklist check
        if (Network_ConnectionManager.Blacklist.Contains(incomingClientToken.nickname))
        {
            // Blacklisting is by nickname only, checked before the version so kicked players
            // receive CONNECTION_REFUSED_BLACKLISTED rather than DIFFERENT_GAMEVERSION.
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("User " + incomingClientToken.nickname + " has been blacklisted");
            ProtocolTokens.CustomDisconnectReason disconnectToken = new ProtocolTokens.CustomDisconnectReason();
            disconnectToken.reason = (int)DisconnectReason.CONNECTION_REFUSED_BLACKLISTED;
            BoltNetwork.Refuse(endpoint, disconnectToken);
            return;
        }

        //version check
        if (incomingClientToken.version != Application.version)
        {
            ProtocolTokens.CustomDisconnectReason disconnectToken = new ProtocolTokens.CustomDisconnectReason();
            disconnectToken.reason = (int)DisconnectReason.DIFFERENT_GAMEVERSION;
            BoltNetwork.Refuse(endpoint, disconnectToken);
            return;
        }

        //connection is open, accept the connection
        if (serverInfo.IsOpen)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("Accept connection");
            BoltNetwork.Accept(endpoint);
        }
        else
        {
            // During migration, known players rejoin even though the room is closed.
            if (Network_HostMigration.hostMigrationOngoing && Network_HostMigration.PlayerConnections.ContainsKey(incomingClientToken.connectionID))
            {
                BoltNetwork.Accept(endpoint);
                return;
            }
            // The password comes from InitConnectionInfo: a code join sends the code, while quick
            // join and name joins send an empty one.
            if (incomingClientToken.password == serverInfo["id"].ToString())
            {
                BoltNetwork.Accept(endpoint);
            }
            else
            {
                BoltNetwork.Refuse(endpoint);
            }
        }
    }

    /// <summary>
    /// Only logs; the accept or refuse decision is made in ConnectRequest.
    /// </summary>
    public override void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token)
    {
        var incomingClientToken = (ProtocolTokens.ConnectionInfo)token;
        if (incomingClientToken != null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("Attempting connection with " + endpoint.Address + ", nick: " + incomingClientToken.nickname);
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.LogError("Client token is null");
        }

    }

    #endregion
}
