/*
 * Tracks which connection ID owns which player slot and that player's score, so that if the host
 * drops, clients can move to a backup host and the match resumes with scores kept. The server
 * picks the lowest-ping connection as backup, tells that connection with BackupChosenEvent, tells
 * all clients the host ID and connection count with BackupHostUpdatedEvent, and broadcasts the
 * static playerConnections table with ExistingHostMigrationInfoEvent. Connection IDs and
 * registered tanks arrive separately and are queued, and AddHostMigrationInfo pairs them. After a
 * remote disconnect, a client sets hostMigrationOngoing: the backup starts a server and the others
 * connect to it. The new server restores scores by new slot, and Update falls back to local play
 * on timeout.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using Bolt;
using TMPro;
using Tanknarok.Network;
using static TanknarokDebug;

public class Network_HostMigration : Bolt.GlobalEventListener
{
	/// <summary>
	/// Static and shared. OnDisconnection sets it; Update clears it on timeout. While it is set,
	/// ResetScores and ResetOnBoltShutDown do nothing.
	/// </summary>
	public static bool hostMigrationOngoing = false;

	/// <summary>
	/// player is the slot used for score lookups and event fields. newPlayerID is the slot from the
	/// latest tank pairing. Clients copy it into player at once; the new server does so in
	/// OnGameIsResuming.
	/// </summary>
	public class HostMigrationInfo
	{
		public int player;
		public int spawnIndex;
		public int score;
		public int newPlayerID;

		public HostMigrationInfo(int player, int spawnIndex, int score)
		{
			this.player = player;
			this.spawnIndex = spawnIndex;
			this.score = score;
		}
	}

	private InitBolt initBolt;
	private Network_ConnectionManager connectionManager;
	private Network_Matchmaking matchMaking;
	private Network_ScoreManager networkScoreManager; 
	private ScoreManager scoreManager; 
	private ColorMenu colorMenu;
	/// <summary>
	/// One less than the connection count from the last BackupHostUpdatedEvent. Zero means there is
	/// nothing to wait for. For example, a count of 3 gives 2.
	/// </summary>
	private int numOfConnectionsToWaitFor;
	private string backupHostID = "";
	private BoltConnection backupHost;
	private bool isBackup;
	private bool wasPlayingMatch;
	private int connectionsUpdated;

	/// <summary>
	/// Latest copy of scoreManager scores keyed by slot, rebuilt on every score change.
	/// </summary>
	Dictionary<Players, int> prevScores = new Dictionary<Players, int>();

	/// <summary>
	/// Tanks and connection IDs are paired one-to-one in arrival order, whichever side arrives
	/// first.
	/// </summary>
	Queue<TankPropertiesContent> tankQueue = new Queue<TankPropertiesContent>();
	Queue<Guid> connectionIDQueue = new Queue<Guid>();
	[SerializeField] TankPropertiesList tanks;

	private float timer;
	/// <summary>
	/// Seconds, since Update adds Time.deltaTime.
	/// </summary>
	private float timeout = 15f;

	/// <summary>
	/// Static, so it outlives any one instance; Start clears it.
	/// </summary>
	static Dictionary<Guid, HostMigrationInfo> playerConnections = new Dictionary<Guid, HostMigrationInfo> ();
	public static Dictionary<Guid, HostMigrationInfo> PlayerConnections { get { return playerConnections; } }

	override public bool PersistBetweenStartupAndShutdown()
	{
		return true;
	}

	/// <summary>
	/// Only the connection chosen in SetBackupHost receives this event.
	/// </summary>
	public override void OnEvent(BackupChosenEvent evnt)
	{
        if(IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>This client is now the backup host!</color>");
        isBackup = true;
        if (backupHostDebug != null)
        {
            backupHostDebug.text = "Is Backup Host: " + isBackup.ToString();
        }
	}

	/// <summary>
	/// UpdateBackupHost sends this before BackupChosenEvent, so every client clears the flag and
	/// only the chosen one sets it again.
	/// </summary>
	public override void OnEvent(BackupHostUpdatedEvent evnt)
	{
        if(IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Server backup host has been updated</color>");
		isBackup = false;
        if (backupHostDebug != null)
        {
            backupHostDebug.text = "Is Backup Host: " + isBackup.ToString();
        }
		numOfConnectionsToWaitFor = evnt.ConnectionCount-1;
		backupHostID = evnt.Host;
		Debug.Log("Backup host ID: " + backupHostID);

		// Stores the backup host ID in the room properties, adding the key if it is missing.
		if (InitBolt.ServerInfo["host"] != null) 
			InitBolt.ServerInfo["host"] = backupHostID;
		else InitBolt.ServerInfo.AddRoomProperty ("host", backupHostID);

		// The token holds the newly connected client's ID, or Guid.Empty when a disconnection
		// triggered the update. The client's own ID is not queued.
		var connectedClient = (ProtocolTokens.ConnectedClient)evnt.ClientConnectedToken;
		if (connectedClient.connectionID != InitBolt.clientID && connectedClient.connectionID != Guid.Empty)
			OnConnection (connectedClient.connectionID); // Register connectionID
	}

	/// <summary>
	/// Each ID is queued at most once, and pairing is tried right away.
	/// </summary>
	public override void OnEvent(ClientConnectedEvent evnt)
	{
		if(!connectionIDQueue.Contains(evnt.ID))
		{
			connectionIDQueue.Enqueue(evnt.ID);
			if( AddHostMigrationInfo() ) if(IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Added HostMigrationInfo via OnConnection</color>");
		}
	}

	public override void OnEvent(ClientDisconnectedEvent evnt)
	{
		// Keeps the client table in step with the server's removal in OnDisconnection.
		if (playerConnections.ContainsKey(evnt.ID)) playerConnections.Remove(evnt.ID);
	}

	/// <summary>
	/// Rebuilds the whole table from the four slot fields. Slot i gets player = newPlayerID = i
	/// with that slot's score. Empty IDs are skipped, and if an ID appears twice the lower slot
	/// wins.
	/// </summary>
	public override void OnEvent(ExistingHostMigrationInfoEvent evnt)
	{
		playerConnections.Clear();

        Guid playerID;
		for (int i = 0; i < 4; i++)
		{
			HostMigrationInfo hostInfo = new HostMigrationInfo(i, 0, 0);
			hostInfo.newPlayerID = i;

            switch (i)
            {
                case 0:
                    hostInfo.score = evnt.P1Score;
                    playerID = evnt.P1ID;
                    break;
                case 1:
                    hostInfo.score = evnt.P2Score;
                    playerID = evnt.P2ID;
                    break;
                case 2:
                    hostInfo.score = evnt.P3Score;
                    playerID = evnt.P3ID;
                    break;
                case 3:
                    hostInfo.score = evnt.P4Score;
                    playerID = evnt.P4ID;
                    break;
                default:
                    playerID = Guid.Empty;
                    break;
            }

            if (!playerConnections.ContainsKey (playerID) && playerID != Guid.Empty)
            {	
                playerConnections.Add(playerID, hostInfo);
            }
		}
	}

	void Start()
	{
		initBolt = GetComponent<InitBolt> ();
		connectionManager = GetComponent<Network_ConnectionManager> ();
		matchMaking = GetComponent<Network_Matchmaking> ();
		scoreManager = FindObjectOfType<ScoreManager> ();
		networkScoreManager = FindObjectOfType<Network_ScoreManager>();

		// The static table may still hold entries from an earlier scene instance.
		playerConnections.Clear ();

		prevScores.Clear();

		colorMenu = FindObjectOfType<ColorMenu>();

        // Each tank registration queues the tank for pairing with a connection ID.
        tanks.OnTankAdded += OnRegisterTank;

		InitBolt.OnGameResuming += OnGameIsResuming;
		InitBolt.OnBoltHasShutDown += ResetOnBoltShutDown;

		// Every score change refreshes prevScores and the table's scores.
		scoreManager.OnNewScoreSet += UpdateScore;

		LevelManager.OnResetLevelManager += OnResetLevelManager;
		LevelManager.OnLevelFinishLoading += ResetPlayerConnectionScores;
		LevelManager.OnMatchOver += ResetScores;

		SubscribeToConnectionEvents (true);
	}

	void OnDestroy()
	{
        tanks.OnTankAdded -= OnRegisterTank;

		InitBolt.OnGameResuming -= OnGameIsResuming;
		InitBolt.OnBoltHasShutDown -= ResetOnBoltShutDown;

		scoreManager.OnNewScoreSet -= UpdateScore;

		LevelManager.OnResetLevelManager -= OnResetLevelManager;
		LevelManager.OnLevelFinishLoading -= ResetPlayerConnectionScores;
		LevelManager.OnMatchOver -= ResetScores;

		SubscribeToConnectionEvents (false);
	}

	public static Theme themeBeforeHostMigration;

	[SerializeField] private TMPro.TextMeshProUGUI backupHostDebug;

	/// <summary>
	/// The timer only runs while a migration is in progress. OnDisconnection resets it, so after 15
	/// seconds without finishing the game falls back to a local single-player server.
	/// </summary>
	void Update()
	{
		if (!hostMigrationOngoing) return;

		timer += Time.deltaTime;
		if (timer >= timeout)
		{
			if(IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.LogError("Timed out during host migration");
			timer = 0;
			hostMigrationOngoing = false;
			initBolt.StartLocalPlay (InitBolt.InitBoltState.OnStartingSinglePlayerServer);
		}
	}

	/// <summary>
	/// Saved so AllClientsReconnected can restore the theme that was active before migration.
	/// </summary>
	void OnResetLevelManager()
	{
        themeBeforeHostMigration = LevelManager.ActiveTheme;
	}

    /// <summary>
    /// Pairs the oldest queued tank with the oldest queued connection ID, and returns false if
    /// either queue is empty. A known ID keeps its old player slot and score but gets the new slot
    /// and spawn order. For example, an ID that had player 2 and now registers as player 0 gets
    /// newPlayerID 0; on the server its player stays 2 until OnGameIsResuming. An unknown ID is
    /// added with both slots set to the tank's player and a score of 0.
    /// </summary>
    bool AddHostMigrationInfo()
    {
        if (tankQueue.Count <= 0 || connectionIDQueue.Count <= 0) return false;

        connectionsUpdated++;

        var tank = tankQueue.Dequeue();
        var conn = connectionIDQueue.Dequeue();

        if (playerConnections.ContainsKey(conn))
        {
            playerConnections[conn].newPlayerID = (int)tank.Player;
            playerConnections[conn].spawnIndex = tank.Tank.spawningOrder;
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| <color=magenta>Updated existing HostMigrationInfo</color>");
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| connection: " + conn);
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| new player: " + tank.Player);
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| old player: " + (Players)playerConnections[conn].player);
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| score: " + playerConnections[conn].score);
        }
        else
        {
            HostMigrationInfo hostInfo = new HostMigrationInfo((int)tank.Player, tank.Tank.spawningOrder, 0);
            hostInfo.newPlayerID = (int)tank.Player;
            playerConnections.Add(conn, hostInfo);
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| <color=magenta>Added HostMigrationInfo</color>");
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| connection: " + conn);
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("| player: " + (Players)hostInfo.player);
        }

        // Clients adopt the new slots at once, so the slot fields of later broadcasts match.
        if (BoltNetwork.IsRunning && BoltNetwork.IsClient)
        {
            foreach (var p in playerConnections.Values)
                p.player = p.newPlayerID;
        }

        // The server rebroadcasts the table after every pairing, so clients stay current.
        if (BoltNetwork.IsServer)
            SendExistingHostMigrationInfoEvent(null);

        /* Host has disconnected and a new host has been chosen */
        if (hostMigrationOngoing && numOfConnectionsToWaitFor != 0 && Network_ConnectionManager.Connections.Count >= numOfConnectionsToWaitFor && BoltNetwork.IsServer)
        {
            OnGameIsResuming();
        }

        return true;
    }

    /// <summary>
    /// Whoever runs the new server takes slot 0.
    /// </summary>
    void UpdateServerPlayerInfo()
	{
		if (playerConnections.ContainsKey(InitBolt.clientID)) 
			playerConnections [InitBolt.clientID].newPlayerID = 0;
	}

	GUIStyle style;
	/// <summary>
	/// Debug overlay: one box per entry, starting 20% down the screen and offset 60 pixels per
	/// player slot.
	/// </summary>
	void OnGUI()
	{
		if (playerConnections.Count > 0 && Debug_FeatureSelect.FeatureEnabled (Debug_FeatureSelect.Feature.HOSTMIGRATION_INFO))
		{
			style = new GUIStyle ("Box");
			style.alignment = TextAnchor.MiddleLeft;

			foreach (var i in playerConnections) 
			{
				int y = Screen.height * 20 / 100;
				int w = Screen.height * 80 / 100;

				int h = Screen.height * 60 / 100;
				GUI.Box(new Rect(10.0f, y + 20*3 * i.Value.player, 300.0f, 40.0f), "| ID: " + i.Key + ",\n| " + (Players)i.Value.player +", Score: "+ i.Value.score, style);
			}
		}
	}

    /// <summary>
    /// Tanks without a player are ignored, and a tank is queued at most once.
    /// </summary>
    void OnRegisterTank(TankPropertiesContent tank)
    {
        if (tank.Player == Players.NONE)
            return;

        if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Tank added to tanklist </color>");
        if (!tankQueue.Contains(tank))
        {
            tankQueue.Enqueue(tank);
        }
        if (AddHostMigrationInfo()) if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Added HostMigrationInfo via OnRegisterTank</color>");
    }

    /// <summary>
    /// Called with true in Start and false in OnDestroy, so the handlers are added and removed in
    /// pairs.
    /// </summary>
    void SubscribeToConnectionEvents(bool subscribe)
	{
        if(subscribe)
        {
            Network_ConnectionManager.OnSessionCreated += OnBoltStartDone;
            Network_ConnectionManager.OnConnection += OnConnection;
            Network_ConnectionManager.OnDisconnection += OnDisconnection;
        }
        else
        {
            Network_ConnectionManager.OnSessionCreated -= OnBoltStartDone;
            Network_ConnectionManager.OnConnection -= OnConnection;
            Network_ConnectionManager.OnDisconnection -= OnDisconnection;
        }
	}

	/// <summary>
	/// Runs when a new session is created. During migration it gives the local player slot 0; with
	/// no connections to wait for, migration ends at once, either back to the lobby or by resuming
	/// in the lobby.
	/// </summary>
	void OnBoltStartDone()
	{
		if (hostMigrationOngoing) 
		{
			UpdateServerPlayerInfo ();
			connectionsUpdated = 0;

			if (numOfConnectionsToWaitFor == 0) 
			{
				if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ("<color=magenta>Host Migration is Done</color>");
				if (!LevelManager.InLobby ())
					initBolt.ResetToLobbyAfterHostMigration ();
				else initBolt.ResumeGameAfterHostMigration(); 
			}
		}
	}

	/// <summary>
	/// Queues the connecting client's ID and tries to pair it. On the server it then chooses the
	/// backup again, reporting the new ID. During migration it finishes once the connection count
	/// equals the target, or when the target is zero.
	/// </summary>
	void OnConnection (BoltConnection connection)
	{
		var token = (ProtocolTokens.ConnectionInfo)connection.ConnectToken;

        if (connection != null && !connectionIDQueue.Contains(token.connectionID))
		{
			connectionIDQueue.Enqueue (token.connectionID);
		}
        if (AddHostMigrationInfo()) if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Added HostMigrationInfo via OnConnection</color>");

		if (BoltNetwork.IsRunning && BoltNetwork.IsServer) 
		{
			UpdateBackupHost (token.connectionID);

			if (hostMigrationOngoing)
			{
				if (Network_ConnectionManager.Connections.Count == numOfConnectionsToWaitFor || numOfConnectionsToWaitFor == 0) 
				{
					if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ("<color=magenta>Host Migration is Done</color>");
					initBolt.AllClientsReconnected (themeBeforeHostMigration);
				}
			}
		}
    }

    /// <summary>
    /// Used when a BackupHostUpdatedEvent reports another client's ID.
    /// </summary>
    void OnConnection(Guid connectionID)
    {
		if (!connectionIDQueue.Contains(connectionID))
		{
			connectionIDQueue.Enqueue (connectionID);
		}
		if (AddHostMigrationInfo()) if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Added HostMigrationInfo via OnConnection</color>");
    }

    /// <summary>
    /// Records whether a match theme, rather than a lobby, is active; OnGameIsResuming uses this to
    /// restore scores or hard-reset them.
    /// </summary>
    public void SetHostMigrationState()
	{
		wasPlayingMatch = LevelManager.ActiveTheme != Theme.MAINLOBBY && LevelManager.ActiveTheme != Theme.WINLOBBY;
		if(IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("Was playing match: " + wasPlayingMatch.ToString());
	}

	void OnDisconnection(BoltConnection connection)
	{
		// Kept unless the connection carries a custom disconnect token; a token of another type is
		// logged and the default stays.
		DisconnectReason reason = DisconnectReason.LOST_CONNECTION_TO_SERVER;
		var token = (ProtocolTokens.ConnectionInfo)connection.ConnectToken;

		try
		{
			var token2 = (ProtocolTokens.CustomDisconnectReason)connection.DisconnectToken;
			if (token2 != null) reason = (DisconnectReason)token2.reason;
		}
		catch(InvalidCastException)
		{
            if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.LogError("HostMigration: InvalidCastException when getting disconnect token");
		}

		if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
		{
			// The server drops the departed ID and tells every client to do the same.
			if (playerConnections.ContainsKey (token.connectionID))		playerConnections.Remove (token.connectionID);

			ClientDisconnectedEvent evnt = ClientDisconnectedEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
			evnt.ID = token.connectionID;
			evnt.Send();
		}
		else if (BoltNetwork.IsRunning && BoltNetwork.IsClient)
		{
			if (connection == BoltNetwork.Server) // we lost connection to server
			{
				if (playerConnections.ContainsKey (token.connectionID))
				{
					foreach(var i in playerConnections)
					{
						/* Find the placeholder connection (the one with 0 as player) and remove it */
						if (i.Value.player == (int)Players.NONE)
						{
							// The break ends the loop right after Remove, because continuing over
							// a modified Dictionary would throw.
							playerConnections.Remove(i.Key);
							break;
						}
					}
				}
			}
		}

		// Restarts the timeout count from this disconnection.
		timer = 0;

		if (BoltNetwork.IsRunning && BoltNetwork.IsClient && connectionManager.remoteDisconnect)
		{
			// Stale tanks and IDs are dropped so they cannot pair with the new host's connections.
			tankQueue.Clear();
			connectionIDQueue.Clear();
			if(IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=red>Is Backup: </color>" + isBackup.ToString());

			// A server shutdown or a player timeout does not start migration.
			if (reason != DisconnectReason.SERVER_SHUTDOWN && reason != DisconnectReason.PLAYER_CONNECTION_TIMEOUT)
			{
				hostMigrationOngoing = true;
				OnHostMigrationStart?.Invoke();
				PrintPlayerConnections();

				if (isBackup) 
				{
                    if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=red>Starting server as migration host HostID: </color>" + backupHostID);
					initBolt.StartBackupHost();
				}
				else
				{
                    if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=red>Migrate to new host </color>(ID: " + backupHostID + ")");
					if (!playerConnections.ContainsKey(InitBolt.clientID)) 
                        if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=red>ClientID </color>" + InitBolt.clientID + " not found");

					MigrateToNewHost();
				}
			}
		}

		if (BoltNetwork.IsServer)
		{
			// Guid.Empty means no new client is reported; the server only chooses a new backup and
			// rebroadcasts the table.
			UpdateBackupHost (Guid.Empty);
			SendExistingHostMigrationInfoEvent (null);
        }
	}

	/// <summary>
	/// Connection i from index 1 up is matched to the tank in slot i, which sets that entry's
	/// player and takes its score from prevScores.
	/// </summary>
	void UpdatePlayerConnections()
	{
		for (int i = 1; i < Network_ConnectionManager.Connections.Count; i++)
		{
			var token = (ProtocolTokens.ConnectionInfo)Network_ConnectionManager.Connections[i].ConnectToken;
			var p = tanks.GetTank ((Players)i);
			playerConnections [token.connectionID].player = (int)p.Player;
			playerConnections [token.connectionID].score = prevScores [p.Player];
		}
	}

	/// <summary>
	/// Points the room's host property at the backup before connecting to it.
	/// </summary>
	public void MigrateToNewHost()
	{
		if (!InitBolt.ServerInfo.CustomRoomProperties.ContainsKey ("host"))
		{
			if(!InitBolt.ServerInfo.AddRoomProperty ("host", backupHostID))
                if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.LogError("Failed to add room property 'host' while migrating to new host");
		} else
			InitBolt.ServerInfo.CustomRoomProperties ["host"] = backupHostID;

		initBolt.AttemptConnectionToBackupHost (backupHostID);
	}

	/// <summary>
	/// Chooses the connection with the lowest PingNetwork; ties go to the earlier index. Because
	/// min starts at 1000, index 0 is chosen if no ping is below that. For example, pings 0.12,
	/// 0.05 and 0.30 give index 1.
	/// </summary>
	void UpdateBackupHost(Guid id)
	{
		if(Network_ConnectionManager.Connections.Count == 0) return;
		float min = 1000f;
		int minIndex = 0;

		for (int i = 0; i < Network_ConnectionManager.Connections.Count; i++)
		{
			float player_ping = Network_ConnectionManager.Connections [i].PingNetwork;
			if (player_ping < min)
			{
				min = player_ping;
				minIndex = i;
			}
		}

		backupHost = Network_ConnectionManager.Connections [minIndex];
		HostUpdated(id);
		SetBackupHost (backupHost);
        if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Set backup host |" + backupHost + "|, ping: " + min + "</color>");
    }

	void SetBackupHost(BoltConnection connection)
	{
		// Addressed to one connection, so only the backup receives it.
		BackupChosenEvent evnt = BackupChosenEvent.Create(connection);
		evnt.Send();
	}

	void HostUpdated(Guid id)
	{
		var token = new ProtocolTokens.ConnectedClient();
		token.connectionID = id;

		// Sent to all clients; ConnectionCount becomes numOfConnectionsToWaitFor plus one on each
		// receiver.
		BackupHostUpdatedEvent evnt = BackupHostUpdatedEvent.Create(GlobalTargets.OnlyClients);
		evnt.Host = InitBolt.ServerInfo["host"].ToString();
		evnt.ConnectionCount = Network_ConnectionManager.Connections.Count;
		evnt.ClientConnectedToken = token;
		evnt.Send();
	}

	/// <summary>
	/// Builds a four-slot score array indexed by newPlayerID; slots without an entry stay 0. For
	/// example, an entry with newPlayerID 1 and score 5 sets scores[1] = 5. Each entry then moves
	/// to its new slot and takes that slot's score.
	/// </summary>
	void OnGameIsResuming()
	{
		int[] scores = new int[4];

		if(IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=magenta>Loading saved scores</color>");

		for (int i = 0; i < scores.Length; i++) scores[i] = 0;

		foreach (var p in playerConnections.Values)
			scores[p.newPlayerID] = p.score;

		if (IsLogLevelActive(LogCategory.HOSTMIGRATION))
		{
			Debug.Log ("<color=magenta>Previous scores</color>");
			foreach (var previousScore in prevScores.Values) Debug.Log (previousScore);

			Debug.Log ("<color=magenta>New scores</color>");
			for (int i = 0; i < scores.Length; i++)
				Debug.Log (scores [i]);
		}

		foreach (var p in playerConnections) 
		{
			p.Value.player = p.Value.newPlayerID;
			p.Value.score = scores [p.Value.player];
		}

		// Clients receive the remapped table before the queues are cleared and scores are applied.
		SendExistingHostMigrationInfoEvent (null);

		tankQueue.Clear();
		connectionIDQueue.Clear();

		// Set by SetHostMigrationState: a match in progress gets its scores restored, while a
		// lobby gets them zeroed.
		if (wasPlayingMatch) 
		{
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("Host Migration -> Was playing match");
			networkScoreManager.UpdateAllScores (scores.ToList());
			scoreManager.ScoreToResetTo = scores.ToList ();
			scoreManager.ResetScores ();
		}
		else 
		{
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("Host Migration -> Was NOT playing match");
			scoreManager.HardResetScores ();
		}
	}

	/// <summary>
	/// Acts only outside a migration and only in a lobby theme. It zeroes the table scores and
	/// fills prevScores with one zero per score slot.
	/// </summary>
	void ResetScores()
	{
        if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("OnMatchOver -> HostMigration.ResetScores()");

        bool lastTankStanding = LevelManager.ActiveTheme == Theme.MAINLOBBY || LevelManager.ActiveTheme == Theme.WINLOBBY;

        if (hostMigrationOngoing || !lastTankStanding) return;

		foreach (var i in playerConnections)
		{
			i.Value.score = 0;
		}

		prevScores.Clear ();
		for (int i = 0; i < scoreManager.GetScores().Variable.Count; i++)
		{
			prevScores.Add ((Players)i, 0);
		}

		scoreManager.HardResetScores ();
	}

	/// <summary>
	/// Takes a fresh snapshot of every slot's score, then gives each entry the score of its player
	/// slot. For example, scores [3, 1] give the entry with player 1 a score of 1.
	/// </summary>
	void UpdateScore(Players player)
	{
        if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("Updating scores in Host Migration Script");

        prevScores.Clear ();

        for (int i = 0; i < scoreManager.GetScores().Variable.Count; i++)
		{
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ((Players)i + ": " + scoreManager.GetScores ().Variable [i]);
			prevScores.Add ((Players)i, scoreManager.GetScores ().Variable [i]);
		}

		foreach (var i in playerConnections)
		{
			i.Value.score = prevScores [(Players)i.Value.player];
		}
	}

	/// <summary>
	/// Sent to one connection when one is given, otherwise to all clients. Each entry fills the
	/// fields for its player slot; slots outside 0 to 3 are skipped, and if two entries share a
	/// slot the later one wins.
	/// </summary>
	void SendExistingHostMigrationInfoEvent(BoltConnection connection)
	{
		ExistingHostMigrationInfoEvent evnt;

		if(connection != null)
			evnt = ExistingHostMigrationInfoEvent.Create (connection);
		else evnt = ExistingHostMigrationInfoEvent.Create (GlobalTargets.OnlyClients);

		evnt.ExistingCount = playerConnections.Count;

		foreach (var i in playerConnections) 
		{
            switch (i.Value.player)
            {
                case 0:
                    evnt.P1ID = i.Key;
                    evnt.P1Score = i.Value.score;
                    break;
                case 1:
                    evnt.P2ID = i.Key;
                    evnt.P2Score = i.Value.score;
                    break;
                case 2:
                    evnt.P3ID = i.Key;
                    evnt.P3Score = i.Value.score;
                    break;
                case 3:
                    evnt.P4ID = i.Key;
                    evnt.P4Score = i.Value.score;
                    break;
            }
		}
		evnt.Send();
	}

	/// <summary>
	/// During a migration the table and backup flag are kept, because the restarted session needs
	/// them.
	/// </summary>
	void ResetOnBoltShutDown()
	{
		if (!hostMigrationOngoing) 
		{
			playerConnections.Clear ();
			isBackup = false;
		}
    }

	/// <summary>
	/// Only logs; the table's scores are left unchanged.
	/// </summary>
	void ResetPlayerConnectionScores(Theme theme, string str)
	{
        if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log("<color=red>Resetting host migration scores</color>" + " (Theme: " + theme + ")");

    }

	void PrintPlayerConnections()
	{
		foreach (var p in playerConnections.Values) 
		{
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ("Player: " + p.player);
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ("New Player ID: " + p.newPlayerID);
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ("Spawn Index: " + p.spawnIndex);
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ("Score: " + p.score);
			if (IsLogLevelActive(LogCategory.HOSTMIGRATION)) Debug.Log ("-----");
		}
	}

	/// <summary>
	/// Raised when a client begins migrating after losing the host.
	/// </summary>
	public static System.Action OnHostMigrationStart;
}
