/*
 * Tracks Bolt client connections on the server and guides each one through initialization. A
 * client that connects while the game loop is not PLAYING is queued and told so;
 * CheckForWaitingConnections, subscribed in SessionCreated, drains that queue once play starts.
 * InitConnection registers the player, spawns or defers its tank, syncs scores, level and colors,
 * then adds the connection to the shared static list and announces it. Players joining mid-match
 * stay on a waiting list until marked ready, and are spawned on the next level load. On disconnect
 * the reason token is read, a client may start host migration, and the server strips the
 * connection from every list and removes its tank.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bolt;
using static ProtocolTokens;
using Tanknarok.Network;
using UdpKit;

/// <summary>
/// Manager for all bolt network connections and their event handling.
/// All events on connection, disconnection, magic package exchange and so on.
/// </summary>
public class Network_ConnectionManager : GlobalEventListener
{
    // List of players waiting to connect to ongoing match
    private static List<WaitingPlayer> playersWaitingToJoinMatch = new List<WaitingPlayer>();        
    
    // Initialized client connections
    private static List<BoltConnection> connections = new List<BoltConnection>();
    
    // Nicknames of players kicked from the session
    private static List<string> blacklist = new List<string>();

    // Connections waiting for initialization until the game loop is playing
    private static List<BoltConnection> connectionsWaitingToForInitialization = new List<BoltConnection>();
    #region REFERENCES
    [SerializeField] private Network_LevelManagerCallbacks levelManager; // Level manager
    [SerializeField] private Tanknarok.Network.Network_ScoreManager scoreManager; // Score manager
    [SerializeField] private Network_ColorMenu colorMenu; // Color menu
    [SerializeField] private Tanknarok.Network.Network_GameManager network_gameManager; // Game manager
    [SerializeField] private Network_TankSpawner tankSpawner; // Tank spawner
    /// <summary>
    /// Used to restart Bolt as local single-player play and to close or confirm the client's
    /// waiting-to-join and migration UI.
    /// </summary>
    [SerializeField] private InitBolt initBoltLobby;
    [SerializeField] private Network_WaitToJoinScreen waitToJoinScreen;
    [SerializeField] private Network_HostMigration hostMigration;
    [SerializeField] private Network_NewPlayerPopUpManager newPlayerPopUpManager;
    #endregion

    /// <summary>
    /// Assigned only on clients, in InitConnection, to the connection that leads to the server.
    /// </summary>
    public static BoltConnection MyConnection;
    /// <summary>
    /// Raised with the new count after each add to or removal from connections.
    /// </summary>
    public static System.Action<int> OnConnectionCountChanged = null;
    
    private System.Action<Theme,string> OnLevelFinishedLoading;
    public static System.Action OnSessionCreated = null;
    public static System.Action<BoltConnection> OnConnection = null;
    public static System.Action<BoltConnection> OnDisconnection = null;
    public static System.Action OnPlayerForceKickedByServer = null;

    /// <summary>
    /// Stays true until DisconnectPlayers runs locally; while it is true, a disconnect on a client
    /// is treated as losing the host and starts host migration. BoltStartDone sets it back to true.
    /// </summary>
    public bool remoteDisconnect = true;
    /// <summary>
    /// Recorded by DisconnectPlayers, read by OnQuitToLobby and cleared again by BoltStartDone.
    /// </summary>
    public bool intentionalQuit = false;

    /// <summary>
    /// Lets SessionCreated do its setup and event subscriptions once per run; the BoltShutdownBegin
    /// overload that takes a disconnect reason clears it.
    /// </summary>
    private bool sessionHasBeenCreated = false;

    #region ACCESSING_PROPERTIES
    /// <summary>
    /// Returns the list itself, so callers that change it change the shared waiting list.
    /// </summary>
    public static List<WaitingPlayer> PlayersWaitingToJoin => playersWaitingToJoinMatch;

    /// <summary>
    /// Counts connections minus waiting players that are not ready yet. Example: 4 connections and
    /// 3 waiting players, one of them ready, gives 4 - 2 = 2.
    /// </summary>
    public static int PlayersWhoAreReady
    {
        get
        {
            var notReadyCount = 0;
            foreach (var playerWaitingToJoin in playersWaitingToJoinMatch)
            {
                if (!playerWaitingToJoin.ready) notReadyCount++;
            }

            return Connections.Count - notReadyCount;
        }
    }
    
    public static List<BoltConnection> Connections
    {
        get { return connections;}
    }

    public static List<string> Blacklist
    {
        get { return blacklist; }
    }

    /// <summary>
    /// Access to get network ping in milliseconds (/2, because ping is one-way)
    /// </summary>
    public static float Ping
    {
        get
        {
            if (BoltNetwork.IsRunning && BoltNetwork.Server != null)
            {
                // PingNetwork is the round trip in seconds, so a round trip of 0.085 gives 43 ms.
                return Mathf.RoundToInt(BoltNetwork.Server.PingNetwork * 1000 / 2f);
            }

            return 0;
        }
    }

    /// <summary>
    /// Full round trip in milliseconds, rounded, so 0.085 s gives 85. Like Ping, it returns 0 when
    /// Bolt is not running or there is no server connection.
    /// </summary>
    public static float PingMS
    {
        get
        {
            if (BoltNetwork.IsRunning && BoltNetwork.Server != null)
            {
                return Mathf.RoundToInt(BoltNetwork.Server.PingNetwork * 1000);
            }

            return 0;
        }
    }
    
    #endregion
    /// <summary>
    /// Set in Awake, so the most recently woken instance is the one other code reaches.
    /// </summary>
    public static Network_ConnectionManager Instance;


    private void Awake()
    {
        Instance = this;
    }

    #region BOLT_EVENTS

    /// <summary>
    /// Only a hosted multiplayer server runs this, and only once per run. It clears the static
    /// lists, creates and spawns the host's own player, then hooks the level and game loop events
    /// whose handlers drive the rest of this class.
    /// </summary>
    public override void SessionCreated(UdpSession session)
    {
        if (!sessionHasBeenCreated && !BoltNetwork.IsSinglePlayer && BoltNetwork.IsServer)
        {
            sessionHasBeenCreated = true;
            connections.Clear();
            playersWaitingToJoinMatch.Clear();
            CreateServerPlayer();

            LevelManager.OnLevelFinishLoading += OnLevelFinishedLoading;
            LevelManager.OnRoundOver += CheckIfNPCShouldBeReplaced;
            LevelManager.OnMatchOver += CheckIfNPCShouldBeReplaced;
            // Lets connections queued in Connected be initialized when the game loop reaches
            // PLAYING.
            network_gameManager.GetGameManager.OnGameLoopStateChanged += CheckForWaitingConnections;

            OnSessionCreated?.Invoke();
        }
    }
    //Bolt event
    public override void BoltStartDone()
    {
        // Reset so that, after a restart, a later client disconnect is again treated as remote.
        remoteDisconnect = true;
        waitToJoinScreen.ToggleActive(false, 0);
        if (BoltNetwork.IsRunning)
        {
            // Clients initialize their game manager later, in InitConnection, once their
            // connection to the server exists.
            if (BoltNetwork.IsServer || BoltNetwork.IsSinglePlayer)
            {
                network_gameManager.Initialize(GameManager.InitializationLevel.SERVER);
            }
           
         
        }

        intentionalQuit = false;
    }

    /// <summary>
    /// This overload only logs the reason and rearms the once-per-run guard used by SessionCreated.
    /// </summary>
    public override void BoltShutdownBegin(AddCallback registerDoneCallback,
        UdpConnectionDisconnectReason disconnectReason)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("Disconnect reason: " + disconnectReason);
        sessionHasBeenCreated = false;
    }

    /// <summary>
    /// Marks the disconnect as local so Disconnected does not start host migration. The server
    /// drops every client connection directly. A client instead disconnects from the server with a
    /// token carrying PLAYER_QUIT_SESSION, which the server's Disconnected reads as the reason.
    /// </summary>
    public void DisconnectPlayers(bool intentionalQuit)
    {
        remoteDisconnect = false;
        this.intentionalQuit = intentionalQuit;
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            foreach (var player in connections)
            {
                player.Disconnect();
            }
        }
        else if (BoltNetwork.IsRunning && BoltNetwork.IsClient)
        {
            if (BoltNetwork.Server != null)
            {
                //Sends disconnect request to the server.
                CustomDisconnectReason disconnectReason = new CustomDisconnectReason();
                disconnectReason.reason = (int) DisconnectReason.PLAYER_QUIT_SESSION;
                BoltNetwork.Server.Disconnect(disconnectReason,UdpConnectionDisconnectReason.Disconnected);
            }
        }
    }

    /// <summary>
    /// Restarts Bolt as a single-player server after an intentional quit, or whenever Bolt is still
    /// running as a client.
    /// </summary>
    public void OnQuitToLobby()
    {
        if (intentionalQuit || (BoltNetwork.IsRunning && BoltNetwork.IsClient))
        {
            initBoltLobby.StartLocalPlay(InitBolt.InitBoltState.OnStartingSinglePlayerServer);
        }
    }

    /// <summary>
    /// Returning true keeps this listener receiving Bolt callbacks across a shutdown and the next
    /// startup.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    //Bolt event
    public override void BoltShutdownBegin(AddCallback registerDoneCallback)
    {
        // Undoes the subscriptions made in SessionCreated, so the next session does not register a
        // second set of handlers.
        LevelManager.OnLevelFinishLoading -= OnLevelFinishedLoading;
        LevelManager.OnRoundOver -= CheckIfNPCShouldBeReplaced;
        LevelManager.OnMatchOver -= CheckIfNPCShouldBeReplaced;
        network_gameManager.GetGameManager.OnGameLoopStateChanged -= CheckForWaitingConnections;
    }

    void CreateServerPlayer()
    {
        // Clears the registry before adding the host player, so no player entries from an earlier
        // session remain.
        NetworkPlayerObjectRegistry.ClearAll();

        NetworkPlayerObjectRegistry.CreateServerPlayer();
        SpawnServerPlayer();
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<Color=Red> Spawn ServerPlayer</Color>");
    }

    void SpawnServerPlayer()
    {
        tankSpawner.SpawnServerTank();
    }

    /// <summary>
    /// Marks each waiting entry with a matching connection as ready. The new WaitingPlayer only
    /// carries the connection for the comparison. Nothing changes if the connection is not waiting.
    /// </summary>
    public static void SetReadyClient(BoltConnection connection)
    {
        WaitingPlayer waitingPlayer = new WaitingPlayer(connection, false); 
        for (int i = 0; i < playersWaitingToJoinMatch.Count; i++)
        {
            //check if connection exists in the list and set its ready field to TRUE
            if (playersWaitingToJoinMatch[i].connection == waitingPlayer.connection)
            {
                PlayersWaitingToJoin[i].ready = true;
            }
        }
    }

    //Bolt event
    public override void Connected(BoltConnection connection)
    {
        // If the game loop is already PLAYING, a new client is initialized at once. In any other
        // state it is queued and sent ClientConnectionQueuedEvent, whose handler shows the
        // wait-to-join screen.
        if (GameManager.gameLoopState == GameLoopState.PLAYING)
        {
            InitConnection(connection);
            return;
        }
        
        //Client is waiting to join
        connectionsWaitingToForInitialization.Add(connection);
        ClientConnectionQueuedEvent evnt = ClientConnectionQueuedEvent.Create(connection);
        evnt.Send();
    }

    /// <summary>
    /// Acts only when the state becomes PLAYING and connections are queued. The loop runs backwards
    /// so RemoveAt does not shift entries not yet visited, and each entry leaves the queue before
    /// InitConnection so it is never initialized twice.
    /// </summary>
    void CheckForWaitingConnections(GameLoopState state)
    {
        if(connectionsWaitingToForInitialization.Count<=0 || state != GameLoopState.PLAYING) return;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=green>CheckForWaitingConnection.Init tanks ("+connectionsWaitingToForInitialization.Count+")</color>");

        for (int i = connectionsWaitingToForInitialization.Count - 1; i >= 0; i--)
        {
            var connection = connectionsWaitingToForInitialization[i];
            connectionsWaitingToForInitialization.RemoveAt(i);
            InitConnection(connection);
        }
    }

    /// <summary>
    /// On the server, a connection already in connections is ignored. Otherwise the player is
    /// registered and its tank, scores, level state and color are set up before it joins
    /// connections and ClientConnectionInitializedEvent is sent. On a client, the server connection
    /// is stored and the game manager initialized. OnConnection fires afterwards in both cases,
    /// except for a duplicate on the server.
    /// </summary>
    void InitConnection(BoltConnection connection)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=magenta>| Connected Callback |</color>");
        if (BoltNetwork.IsServer) // Server part of the initalization sequence
        {
            if (connections.Contains(connection))
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("Client has already connected");
                return;
            }

            // A missing connect token is only logged, and initialization goes on either way.
            if (connection.ConnectToken == null)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.LogError("No connect token attached");
            }
            else
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=red>Connect token attached</color>");
            }

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                Debug.Log("<color=blue>Connect new player: </color>" + connection);
            
            NetworkPlayerObjectRegistry.CreateClientPlayer(connection);
            TankInitialization(connection);
            ScoreInitialization(connection);
            LevelManagerInitialization(connection);
            
            colorMenu.HandleNewConnection(connection); // Color initialization
            
            // Added only after the per-player setup, so connections and the count event reflect
            // players who are fully set up.
            connections.Add(connection); //Add connection to the list of connections

            OnConnectionCountChanged?.Invoke(connections.Count);
            
            newPlayerPopUpManager.ConnectNewPlayer(connection);
            
            ClientConnectionInitializedEvent evnt = ClientConnectionInitializedEvent.Create(connection);
            evnt.Send();
        }
        if (BoltNetwork.IsClient)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=yellow>MyConnection is set</color>");
            MyConnection = connection; // Client part of initialization sequence
            InitializeGameManager();
        }
        
        OnConnection?.Invoke(connection);
        
    }

    /// <summary>
    /// Hides the wait-to-join screen only if it is showing and a lobby theme is active. The lobby's
    /// waiting UI is stopped in every case.
    /// </summary>
    public override void OnEvent(ClientConnectionInitializedEvent evnt)
    {
        if (waitToJoinScreen.Active)
        {
            if (LevelManager.ActiveTheme == Theme.WINLOBBY || LevelManager.ActiveTheme == Theme.MAINLOBBY)
            {
                waitToJoinScreen.ToggleActive(false, 0);
            }
        }

        initBoltLobby.StopWaitingToJoinGameUI();
    }

    public override void OnEvent(ClientConnectionQueuedEvent evnt)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>ClientConnectionQueuedEvent</color>");
        waitToJoinScreen.ToggleActive(true, 0);
    }

    /// <summary>
    /// The server sends this from TankInitialization when a client joins outside the lobby. While
    /// host migration is ongoing, it instead tells the lobby that this client has finished
    /// migrating.
    /// </summary>
    public override void OnEvent(ClientConnectedButWaiting evnt)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>ClientConnectedButWaiting</color>");
        //Always show if host migration hasnt completed (Player is no longer waiting to join fix)
        if (!Network_HostMigration.hostMigrationOngoing)
        {
            //This check is to ensure that when you connect in WIN lobby you dont see the pop up for waiting for players to join! 
            if (!waitToJoinScreen.Active && evnt.CurrentTheme != (int) Theme.MAINLOBBY && evnt.CurrentTheme != (int) Theme.WINLOBBY
               )
            {
                // Opens the screen with the server's current theme; this is skipped in the main or
                // win lobby and when the screen is already visible.
                waitToJoinScreen.ToggleActive(true, evnt.CurrentTheme);
            }
        }
        else
        {
            initBoltLobby.ClientDoneMigrating();
        }
    }

    public override void OnEvent(ClientStopWaitingToJoin evnt)
    {
        if (waitToJoinScreen.Active)
        {
            waitToJoinScreen.ToggleActive(false, 0);
        }
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>StopWaiting</color>");
    }

    void CheckIfNPCShouldBeReplaced()
    {
    }
    
    /// <summary>
    /// Removes a single NPC tank, and only if NPCs are active.
    /// </summary>
    void RemoveNPC()
    {
        if(TankSpawner.NPCsActive)TankSpawner.RemoveNPCTank();
    }

    #endregion

    #region INITIALIZATION

    /// <summary>
    /// In the lobby, a joining player replaces an NPC and spawns at once. During a level the spawn
    /// is delayed, the player is added to the waiting list as not ready, and the client is sent
    /// ClientConnectedButWaiting with the active theme so it can show its waiting screen.
    /// </summary>
    private void TankInitialization(BoltConnection connection)
    {
        if (LevelManager.InLobby() )
        {
            RemoveNPC();
            StartCoroutine(tankSpawner.SpawnImmediate(connection));
        }
        else
        {
            tankSpawner.SpawnDelayed(connection);
            playersWaitingToJoinMatch.Add(new WaitingPlayer(connection,false));
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=green>PlayersWaitingToJoin (" + playersWaitingToJoinMatch.Count.ToString() + ")</color>");
            
            ClientConnectedButWaiting waitingEvnt = ClientConnectedButWaiting.Create(connection);
            waitingEvnt.CurrentTheme = (int) LevelManager.ActiveTheme;
            waitingEvnt.Send();
        }
    }

    /// <summary>
    /// Removes one NPC for each waiting player already marked ready.
    /// </summary>
    public void RemoveNPCTanks()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>Players waiting to join: " + playersWaitingToJoinMatch.Count + "</color>");
        for (int i = 0; i < playersWaitingToJoinMatch.Count; i++)
        {
            if (playersWaitingToJoinMatch[i].ready == true)
            {
                RemoveNPC();
            }
        }
    }

    /// <summary>
    /// Runs backwards so RemoveAt is safe. Each ready player is told to stop waiting, gets its tank
    /// spawned and initialized, and leaves the list; players not ready yet stay for a later level
    /// load.
    /// </summary>
    public void SpawnNewAndInitializeTanksOnLevelLoad()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>SpawnNewAndInitializeTanksOnLevelLoad()</color>");
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=green>PlayersWaitingToJoin (" + playersWaitingToJoinMatch.Count.ToString() + ")</color>");
        for (int i = playersWaitingToJoinMatch.Count - 1; i >= 0; i--)
        {
            if (playersWaitingToJoinMatch[i].ready == true)
            {
                ClientStopWaitingToJoin clientStopWaitingToJoin = ClientStopWaitingToJoin.Create(playersWaitingToJoinMatch[i].connection);
                clientStopWaitingToJoin.Send();
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("Send stop event to connection: " + playersWaitingToJoinMatch[i].connection);
                tankSpawner.SpawnNewAndInitializeTanks(playersWaitingToJoinMatch[i].connection,true);
                playersWaitingToJoinMatch.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Score sync is skipped in the lobby.
    /// </summary>
    private void ScoreInitialization(BoltConnection connection)
    {
        if (!LevelManager.InLobby()) scoreManager.UpdateAllScores(connection); //Initializes scoreboard and sync scores
    }

    private void LevelManagerInitialization(BoltConnection connection)
    {
        if (connection == null) return;
        levelManager.SendInitializeEvents(connection);
    }

    /// <summary>
    /// Called from the client path of InitConnection. The two checks are independent, so each role
    /// picks its own initialization level.
    /// </summary>
    private void InitializeGameManager()
    {
        if (BoltNetwork.IsClient)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("Client ServerInitialize");
            network_gameManager.Initialize(GameManager.InitializationLevel.CLIENT);
        }

        if (BoltNetwork.IsServer)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("GameManager ServerInitialize");
            network_gameManager.Initialize(GameManager.InitializationLevel.SERVER);
        }
    }

    #endregion

    #region DISCONNECT EVENTS
    // Events handling players during disconnection
            
    public override void Disconnected(BoltConnection connection)
    {
        //Get disconnect reason
        DisconnectReason disconnectReason = DisconnectReason.LOST_CONNECTION_TO_SERVER;
        // The reason defaults to LOST_CONNECTION_TO_SERVER, and a CustomDisconnectReason token
        // overrides it. A null token passes the cast and keeps the default; a token of another
        // type throws InvalidCastException, which is caught and also keeps the default.
        try
        {
            CustomDisconnectReason token = (CustomDisconnectReason) connection.DisconnectToken;
            if (token != null)
            {
                disconnectReason = (DisconnectReason) token.reason;
            }
            
        }
        catch (System.InvalidCastException e)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.LogError("ConnectionManager: InvalidCastException when getting disconnect token");
        }
        
        // While migration is running, any disconnect that carries a reason of its own (not the lost
        // connection fallback) is ignored entirely, including the server-side cleanup below.
        if(Network_HostMigration.hostMigrationOngoing && disconnectReason != DisconnectReason.LOST_CONNECTION_TO_SERVER) return;
        
        //Remote disconnect: start host migration & reset level manager
        if (remoteDisconnect && BoltNetwork.IsRunning && BoltNetwork.IsClient)
        {
            // Reached only on a client whose disconnect was not started locally through
            // DisconnectPlayers. The host is treated as gone, so the migration state is set before
            // the level manager resets.
            hostMigration.SetHostMigrationState();
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("Reset Level Manager before performing host migration operations");
            levelManager.ResetLevelManager(); //Resets level manager and load main menu 
        }
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>Bolt Disconnect</color>");
        
        if (BoltNetwork.IsServer)
        {
            // A connection still queued for initialization has no player or tank yet, so only its
            // queue entry is removed; otherwise it is taken off the waiting-to-join list.
            // TerminateConnectionReferences runs in both cases and returns early for connections
            // that were never initialized.
            if (!RemoveConnectionFromWaitingForInitList(connection))
            {
                RemoveConnectionFromWaitingToJoinMatchList(connection);
            }

            TerminateConnectionReferences(connection);
        }
        
        OnDisconnection?.Invoke(connection);

    }

    /// <summary>
    /// Ignores connections that are not in connections. Otherwise it removes the connection,
    /// reports the new count, rechecks level loading only if at least one client remains, and
    /// removes the tank before the registry entry, because RemoveTank looks the player up in the
    /// registry.
    /// </summary>
    void TerminateConnectionReferences(BoltConnection connection)
    {
        if (!connections.Contains(connection)) return;
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>--Bolt Disconnect - SERVER</color>");
            connections.Remove(connection);
            OnConnectionCountChanged?.Invoke(connections.Count);
            newPlayerPopUpManager.DisconnectNewPlayer(connection);
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("Connection count: " + connections.Count);
            if (connections.Count >= 1) levelManager.CheckIfClientsDoneLoadingLevel(); // Run level load check on clients if other connections are pending

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=blue>--Bolt Disconnect - SERVER HERE</color>");
            RemoveTank(connection); //Remove tank from battlefield
            NetworkPlayerObjectRegistry.RemovePlayer(connection);
        }
    }

    private bool RemoveConnectionFromWaitingForInitList(BoltConnection connection)
    {
        //Remove player if they are waiting for Init
        if (connectionsWaitingToForInitialization.Contains(connection))
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=green>Connection was found in ConnectionsWaitingForTankInit</color>");
            connectionsWaitingToForInitialization.Remove(connection);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removing inside the foreach works because the method returns right after the removal; only
    /// the first matching entry is removed.
    /// </summary>
    private bool RemoveConnectionFromWaitingToJoinMatchList(BoltConnection connection)
    {
        foreach (var player in playersWaitingToJoinMatch)
        {
            if(player.connection == connection)
            {
                if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=green>Connection was found in PlayersWaitingToJoinMatch</color>");
                playersWaitingToJoinMatch.Remove(player);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does something only on a running server. When the registry finds the nickname, it is
    /// blacklisted (unless addToBlacklist is false or it is already listed) and the client is
    /// disconnected with a token carrying disconnectReason, which Disconnected on its side reads.
    /// An unknown nickname is only logged and is not blacklisted.
    /// </summary>
    public static void KickPlayer(string nickname, DisconnectReason disconnectReason, bool addToBlacklist = true)
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            //Send kick request to the client
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<color=red>Kicking " + nickname + " from session</color>");
            var connection = NetworkPlayerObjectRegistry.GetNetworkPlayerConnection(nickname); //find the connection
            if (connection != null)
            {
                if (addToBlacklist && !blacklist.Contains(nickname))
                {
                    blacklist.Add(nickname);
                }

                CustomDisconnectReason disconnectToken = new CustomDisconnectReason();
                disconnectToken.reason = (int) disconnectReason;
                connection.Disconnect(disconnectToken, UdpConnectionDisconnectReason.Disconnected);
            }
            else
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.LogError("Player " + nickname + " not found when trying to kick player");
            }
        }
    }

    /// <summary>
    /// Removes a tank instance from the battlefield
    /// </summary>
    /// <param name="connection">Lost connection</param>
    void RemoveTank(BoltConnection connection)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) Debug.Log("<Color=Blue>Player " + connection + " disconnected from the server</Color>");
        // Looked up first, because TerminateConnectionReferences removes the registry entry only
        // after this method returns.
        var playerObject = NetworkPlayerObjectRegistry.GetNetworkPlayer(connection);
        WaitingPlayer waitingPlayer = playersWaitingToJoinMatch.Find(player => player.connection == connection);
        // A player still waiting to join has no tank on the battlefield yet.
        if (waitingPlayer != null)
        {
            playersWaitingToJoinMatch.Remove(waitingPlayer);
        }
        else
        {
            // The spawner drops its record of the tank, and the tank object is destroyed over the
            // network only if the player has one.
            tankSpawner.RemoveTank(connection);
            if (playerObject.tank != null)
            {
                BoltNetwork.Destroy(playerObject.tank.gameObject);
            }
        }
    }
    #endregion
}
