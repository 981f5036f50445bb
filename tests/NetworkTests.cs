using System;
using System.Collections.Generic;
using System.IO;
using Bolt;
using Rewired;
using Steamworks;
using TMPro;
using UdpKit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The network modes as the host runs them: local play, the lobby's mode pads and the online modes,
// which find no server here and come back to local play, and the sync of the host's events.
public class NetworkTests : GameTest
{
    private readonly List<InitBolt.InitBoltState> states = new List<InitBolt.InitBoltState>();
    private readonly List<string> texts = new List<string>();

    public NetworkTests()
    {
        Boot();
        InitBolt.OnInitBoltStateChanged += state => states.Add(state);
        InitBolt.OnInitBoltStateChanged += state => texts.Add(Find<TextMeshProUGUI>("Network Info Text").text);
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        states.Clear();
        texts.Clear();
    }

    private static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    private static InitBolt InitBolt => UnityEngine.Object.FindObjectOfType<InitBolt>();

    private static TankBehaviour Tank => Scenes.TankList.GetTank(Players.PLAYER1).Tank;

    private static bool Active(Animator animator) => (bool)Get<Dictionary<string, object>>(animator, "parameters")["Active"];

    // Player one's tank moved (its body) onto a pad, standing there while the pad's triggers see it.
    private static void StandOnPad(Network_ModeSelection.SelectionMode mode)
    {
        Network_ModeSelection pad = Array.Find(UnityEngine.Object.FindObjectsOfType<Network_ModeSelection>(), each => each.Mode == mode);
        Tank.GetComponent<Rigidbody>().position = pad.transform.position;
        EngineLoop.RunFrames(130);
    }

    // Player one's tank drives ahead from its spawn and rolls onto the pad into the online lobby,
    // where it stops (the lobby's change puts the tank back on its spawn).
    private static void EnterOnlineLobby()
    {
        Player player = ReInput.players.GetPlayer(0);
        Vector3 pad = Array.Find(UnityEngine.Object.FindObjectsOfType<Network_ModeSelection>(), each => each.Mode == Network_ModeSelection.SelectionMode.ENTERONLINELOBBY).transform.position;
        player.SetAxis(RewiredInputStrings.tankMoveVertical, 1f);
        for (int frame = 0; frame < 300 && Tank.transform.position.z < pad.z - 2; frame++)
        {
            EngineLoop.RunFrame();
        }
        player.SetAxis(RewiredInputStrings.tankMoveVertical, 0f);
        for (int frame = 0; frame < 300 && GameManager.networkState != NetworkState.ONLINE; frame++)
        {
            EngineLoop.RunFrame();
        }
        EngineLoop.RunFrames(10);
    }

    private static void Type(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            Input.SetKey(key, true);
            EngineLoop.RunFrame();
            Input.SetKey(key, false);
            EngineLoop.RunFrame();
        }
    }

    private static void AssertBackInLocalPlay()
    {
        EngineLoop.RunFrames(60);
        Assert.Equal(InitBolt.BoltState.RunningSinglePlayer, InitBolt.boltState);
        Assert.True(BoltNetwork.IsSinglePlayer);
        Assert.True(GameObject.Find("Local Lobby").activeSelf);
        Assert.Equal(NetworkState.LOCAL, GameManager.networkState);
        Assert.True(Tank.gameObject.activeSelf);
    }

    [Fact]
    public void BootStartsLocalPlayInTheLocalLobbyWithoutInternetWithOrbitalSeedsDrawn()
    {
        Assert.True(InitBolt.Running);
        Assert.Equal(InitBolt.InitializerState.Started, InitBolt.initializerState);
        AssertBackInLocalPlay();
        Assert.False(GameObject.Find("Online Lobby") != null);
        Assert.False(Network_ConnectionStatus.HasInternet);
        Assert.False(Get<bool>(Find<CanvasGroupAlphaAnimator>("Lost Internet"), "active"));
        Assert.True(Network_VersionCheck.versionUpToDate);

        Assert.Equal(10, Get<IntVariableList>(UnityEngine.Object.FindObjectOfType<Network_InitializeSeeds>(), "orbitalSeeds").Variable.Count);
    }

    [Fact]
    public void HostingCreatesNoSessionAndFallsBackToLocalPlayWithItsRoomCodeRegion()
    {
        InitBolt.ChangeBestRegion(BoltRegions.BoltRegion.JAPAN);
        EnterOnlineLobby();
        Assert.True(GameObject.Find("Online Lobby").activeSelf);
        Assert.Equal(NetworkState.ONLINE, GameManager.networkState);
        Assert.Equal("0", Find<TextMeshProUGUI>("Online Player Count").text);

        string published = null;
        InitBolt.OnInitBoltStateChanged += state => published ??= state == InitBolt.InitBoltState.OnRunningOnlineServer ? Connect : null;
        StandOnPad(Network_ModeSelection.SelectionMode.SERVER);

        Assert.Equal(new[] { InitBolt.InitBoltState.OnStartingOnlineServer, InitBolt.InitBoltState.OnRunningOnlineServer,
            InitBolt.InitBoltState.OnStartingSinglePlayerServer, InitBolt.InitBoltState.OnStartingSinglePlayerServer,
            InitBolt.InitBoltState.OnRunningSinglePlayerServer }, states);
        Assert.Equal("Creating server", texts[0]);
        Assert.Equal("Going back to local play", texts[^1]);
        AssertBackInLocalPlay();
        // The room code, copied for sharing, has six digits and carries the region hosted in.
        string code = GUIUtility.systemCopyBuffer;
        Assert.Matches("^[1-9][0-9]{5}$", code);
        Assert.Equal(BoltRegions.BoltRegion.JAPAN, BoltRegions.GetRegionFromID(code));
        // The invite handler gave friends the room's host name to join by while hosting, and
        // withdrew it in local play.
        Assert.Equal(InitBolt.ServerInfo["host"], published);
        Assert.Equal("", Connect);
    }

    [Fact]
    public void QuickJoinFindsNoSessionThenOffersHostingOrCancelBackToLocalPlay()
    {
        EnterOnlineLobby();
        StandOnPad(Network_ModeSelection.SelectionMode.QUICK);
        Assert.Equal(InitBolt.BoltState.RunningClient, InitBolt.boltState);
        Assert.Equal(new[] { "Preparing quick join", "Searching for a game" }, texts);
        Animator offer = Find<Animator>("Start Server Popup");

        EngineLoop.RunFrames(600);
        Assert.Equal(InitBolt.InitBoltState.OnQuickJoinTakingLong, states[^1]);
        Assert.True(Active(offer));
        Press(0, RewiredInputStrings.onlineCancel);
        EngineLoop.RunFrames(5);
        Assert.Equal("Going back to local play", texts[^1]);
        AssertBackInLocalPlay();

        // Taking the offer hosts instead, which fails as hosting does.
        EnterOnlineLobby();
        StandOnPad(Network_ModeSelection.SelectionMode.QUICK);
        EngineLoop.RunFrames(600);
        Press(0, RewiredInputStrings.onlineAction);
        EngineLoop.RunFrames(5);
        Assert.Contains(InitBolt.InitBoltState.OnStartingOnlineServer, states);
        Assert.False(Active(offer));
        AssertBackInLocalPlay();
    }

    [Fact]
    public void JoinByCodeSearchesTheCodesRegionTimesOutAndEscapeGoesBackToLocalPlay()
    {
        EnterOnlineLobby();
        StandOnPad(Network_ModeSelection.SelectionMode.CODE);
        GameObject entry = GameObject.Find("Room Code Entry");
        Assert.True(entry.activeSelf);

        // A typed code with a leading zero still names a region.
        Type(KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Return);
        EngineLoop.RunFrames(5);
        Assert.False(entry.activeSelf);
        Assert.Equal(BoltRegions.GetRegionFromID("012345"), InitBolt.regionCode);
        Assert.Equal(InitBolt.InitializerState.AttemptJoinServerViaID, InitBolt.initializerState);
        Assert.Equal("Finding game by ID", texts[^1]);

        // Empty session lists give up the search; a code join keeps its client for another code.
        Network_Matchmaking matchmaking = UnityEngine.Object.FindObjectOfType<Network_Matchmaking>();
        for (int i = 0; i < 6; i++)
        {
            matchmaking.SessionListUpdated(new Map<Guid, UdpSession>());
        }
        EngineLoop.RunFrames(5);
        Assert.Equal(InitBolt.BoltState.RunningClient, InitBolt.boltState);

        EngineLoop.RunFrames(900);
        Assert.Equal(InitBolt.InitBoltState.OnConnectionViaIDFailed, states[^1]);
        Assert.Equal(InitBolt.ConnectionState.CONNECTION_FAILED, InitBolt.connectionState);
        Assert.True(Active(Find<Animator>("Retry ID Popup")));
        Assert.True(entry.activeSelf);

        // A search that times out after an empty list leaves the next search all its retries.
        Type(KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Return);
        EngineLoop.RunFrames(5);
        matchmaking.SessionListUpdated(new Map<Guid, UdpSession>());
        EngineLoop.RunFrames(900);
        Assert.Equal(0, Get<int>(matchmaking, "retries"));
        Assert.True(entry.activeSelf);

        Type(KeyCode.Escape);
        EngineLoop.RunFrames(5);
        Assert.False(entry.activeSelf);
        Assert.Equal("Going back to local play", texts[^1]);
        AssertBackInLocalPlay();
    }

    // An event from the host arriving: Bolt raises it on every listener of this machine.
    private static void Receive(Bolt.Event evnt)
    {
        foreach (GlobalEventListener listener in UnityEngine.Object.FindObjectsOfType<GlobalEventListener>())
        {
            listener.GetType().GetMethod("OnEvent", new[] { evnt.GetType() }).Invoke(listener, new object[] { evnt });
        }
    }

    // A join by code that finds nothing keeps a client running for 15 s: time to follow the
    // events a host would send it.
    private static void StartClient()
    {
        InitBolt.AttemptConnectionWithID("412345");
        EngineLoop.RunFrames(5);
        Assert.True(BoltNetwork.IsClient);
    }

    private static string Connect => SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "connect");

    // A friend's join request as Steam gives it: the friend's "connect" rich presence names the
    // match (the stand-in keeps only this user's rich presence, so the friend is this user).
    private static void Invite(string match)
    {
        SteamFriends.SetRichPresence("connect", match);
        Callback<GameRichPresenceJoinRequested_t>.Raise(new GameRichPresenceJoinRequested_t { m_steamIDFriend = SteamUser.GetSteamID() });
    }

    [Fact]
    public void AnInviteJoinsByMatchNameFromTheLocalLobbyOnlyAndFallsBackWithConnectionFailed()
    {
        int denied = 0;
        InitBolt.OnRichPresenceDenied += () => denied++;
        Invite("12" + Guid.NewGuid());
        EngineLoop.RunFrames(3);
        Assert.Equal(BoltRegions.BoltRegion.USAWEST, InitBolt.regionCode);
        Assert.Equal(InitBolt.BoltState.RunningClient, InitBolt.boltState);
        Assert.Equal("Finding game by ID", texts[0]);

        // Invites are taken from the local lobby only.
        Invite("7" + Guid.NewGuid());
        Assert.Equal(1, denied);

        // The join is retried five times, each with the player's connection info, then given up.
        EngineLoop.RunFrames(10);
        Assert.NotNull(Get<ProtocolTokens.ConnectionInfo>(UnityEngine.Object.FindObjectOfType<Network_Matchmaking>(), "lastSavedConnectionInfo"));
        Assert.Equal(InitBolt.InitBoltState.OnConnectionFailed, states[^3]);
        Assert.Equal("Connection failed", texts[^3]);
        AssertBackInLocalPlay();
    }

    [Fact]
    public void AHostSeesThePrivacyLeverClosedAndPlayerOnesShotHeatsItUntilTheSessionFails()
    {
        // Hosting, as the server pad does: the session fails here a frame after the server runs,
        // too soon for the three shots that switch the lever.
        EnterOnlineLobby();
        InitBolt.CreateServer();
        EngineLoop.RunFrames(2);
        Assert.Equal(InitBolt.BoltState.RunningOnlineServer, InitBolt.boltState);
        Transform lever = GameObject.Find("Session Privacy Lever").transform;
        Assert.Equal((Color.gray, Color.white), (lever.Find("Yes").GetComponent<TMP_Text>().color, lever.Find("No").GetComponent<TMP_Text>().color));
        Transform handle = lever.Find("Lever");
        Quaternion closed = handle.rotation;

        BaseShot shell = new GameObject("Shell").AddComponent<BaseShot>();
        shell.Owner = Players.PLAYER1;
        handle.GetComponent<InteractableCollider>().ExternalTrigger(shell.gameObject, false);
        EngineLoop.RunFrame();
        Assert.True(handle.rotation.z < closed.z);
        AssertBackInLocalPlay();
        Assert.Null(GameObject.Find("Session Privacy Lever"));
        Assert.Equal(false, InitBolt.ServerInfo["open"]);
    }

    [Fact]
    public void AClientAppliesTheHostsJoinScreensSettingsSeedsAndThemeAndLocalPlayRestoresItsLimits()
    {
        Scenes.MaxScore.Variable = 3;
        StartClient();
        Network_WaitToJoinScreen screen = Get<Network_WaitToJoinScreen>(UnityEngine.Object.FindObjectOfType<Network_ConnectionManager>(), "waitToJoinScreen");

        Receive(ClientConnectionQueuedEvent.Create(null));
        MenuUpdateEvent settings = MenuUpdateEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
        settings.MaxPoints = 9;
        Receive(settings);
        OrbitalStrikeInitEvent seeds = OrbitalStrikeInitEvent.Create(null, ReliabilityModes.ReliableOrdered);
        seeds.Token = new ProtocolTokens.OrbitalStrikeSeeds { seeds = "4,5,6" };
        Receive(seeds);
        PreloadThemeEvent theme = PreloadThemeEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        theme.Theme = (int)Theme.Ice;
        Receive(theme);
        EngineLoop.RunFrames(2);
        Assert.True(screen.Active);
        Assert.Equal(9, Scenes.MaxScore.Variable);
        IntVariableList orbitalSeeds = Get<IntVariableList>(UnityEngine.Object.FindObjectOfType<Network_InitializeSeeds>(), "orbitalSeeds");
        Assert.Equal(new List<int> { 4, 5, 6 }, orbitalSeeds.Variable);
        Assert.Equal(Theme.Ice, LevelManager.PreloadedTheme);

        // Admitted while the lobby plays: the queue screen goes and the connection text clears.
        Receive(ClientConnectionInitializedEvent.Create(null));
        EngineLoop.RunFrames(2);
        Assert.False(screen.Active);
        Assert.Equal(InitBolt.InitBoltState.OnClientConnectedAndReady, states[^1]);

        InitBolt.StartLocalPlay();
        AssertBackInLocalPlay();
        Assert.Equal(3, Scenes.MaxScore.Variable);
    }

    [Fact]
    public void TheHostsInstallsDamageHonksScoresAndKillsApplyOnceWithoutEchoes()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            TankShooting shooting = Tank.GetComponent<TankShooting>();
            int installs = 0;
            shooting.OnInstallNewWeapon += weapon => installs++;
            int scores = 0;
            UnityEngine.Object.FindObjectOfType<ScoreManager>().OnNewScoreSet += player => scores++;

            shooting.SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/Explosive"));
            Tank.Damage(new Damage(1, Players.NONE, 0, Damage.DamageType.HITPOINT, Vector3.zero));
            Press(0, RewiredInputStrings.tankHonk);
            EngineLoop.RunFrames(30);
            Assert.Equal(1, installs);
            Assert.Equal(4, Tank.TankProperties.Health);

            Press(1, RewiredInputStrings.lobbyJoin);
            EngineLoop.RunFrames(30);
            ReadyUp();
            Kill(Players.PLAYER2);
            EngineLoop.RunFrames(60);
            Assert.Equal(1, scores);
            Assert.Equal(new List<int> { 1, 0, 0, 0 }, Scenes.Scores.Variable);

            // A kill the host's shot registers is counted once; one the host reports is counted on arrival.
            int kills = 0;
            Tanknarok.Stats.Stats_Weapon.OnTankKilled += (local, shooter, target, weapon) => kills++;
            Tanknarok.Stats.Stats_Weapon.RegisterKill(Players.PLAYER1, Players.PLAYER2, 0);
            EngineLoop.RunFrames(30);
            Assert.Equal(1, kills);
            KillStatsEvent reported = KillStatsEvent.Create(GlobalTargets.Others, ReliabilityModes.ReliableOrdered);
            reported.PlayerKilled = (int)Players.PLAYER2;
            Receive(reported);
            Assert.Equal(2, kills);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void SimulatedPingAndLossFollowTheirSlidersAndFieldsWithinRange()
    {
        // The debug hotkeys (L+M) show the simulation panel, which starts hidden.
        UnityEngine.Object.FindObjectOfType<Debug_Hotkeys>().TogglePingPacketLossUI();
        Slider pingSlider = GameObject.Find("Ping").GetComponentInChildren<Slider>();
        TMP_InputField pingField = GameObject.Find("Ping").GetComponentInChildren<TMP_InputField>();
        IntVariable ping = Get<IntVariable>(InitBolt, "simulatedPing");
        pingSlider.value = 40;
        Assert.Equal(40, ping.Variable);
        Assert.Equal("40", pingField.text);
        pingField.text = "250";
        pingField.OnDeselect(null);
        Assert.Equal(100, ping.Variable);
        Assert.Equal(100, pingSlider.value);

        GameObject.Find("Loss").GetComponentInChildren<Slider>().value = 30;
        Assert.Equal(0.3f, Get<FloatVariable>(InitBolt, "simulatedPacketLoss").Variable, 3);
    }

    [Fact]
    public void AClientThatLosesItsHostMigratesToTheBackupAndFallsBackWhenNoneIsFound()
    {
        StartClient();
        BoltConnection host = new BoltConnection();
        foreach (GlobalEventListener listener in UnityEngine.Object.FindObjectsOfType<GlobalEventListener>())
        {
            listener.Disconnected(host);
        }
        Assert.True(Network_HostMigration.hostMigrationOngoing);
        Assert.Equal(InitBolt.InitializerState.HostMigration, InitBolt.initializerState);
        Assert.Equal("The host left the game", texts[^1]);

        // Without its server Bolt shuts the client down; it restarts to join the backup host.
        BoltLauncher.Shutdown();
        EngineLoop.RunFrames(150);
        Assert.Contains(InitBolt.InitBoltState.OnMigratingToBackupHost, states);
        Assert.Contains("The host left, migrating host", texts);
        Assert.Contains(InitBolt.InitBoltState.OnConnectionFailed, states);
        Assert.False(Network_HostMigration.hostMigrationOngoing);
        AssertBackInLocalPlay();
    }
}
