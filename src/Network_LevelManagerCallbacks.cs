/*
 * Server and single-player bridge from LevelManager to Bolt. On BoltStartDone it subscribes to
 * level-manager events and relays loads, themes, theme preloads and debug loads to clients as
 * reliable ordered events. It counts clients that report a loaded level and finishes the load
 * sequence once enough players are ready. It also answers entity-init requests with a start delay.
 * The forceLoading flag, set by a debug forced load, suppresses the normal level, theme and
 * preload relays until the next level finishes loading.
 */
using System;
using System.Collections.Generic;
using Bolt;
using UnityEngine;

public class Network_LevelManagerCallbacks : GlobalEventListener
{
    /// <summary>
    /// Raised by client events and zeroed together by ResetCounters; only the level counter is
    /// checked here.
    /// </summary>
    int clientsDoneLoadingTheme = 0;
    int clientsDoneLoadingLevel = 0;
    int clientsDoneCountingDown = 0;

    /// <summary>
    /// Rebuilt per connection by UpdateConnectionInfo, in the same index order as
    /// Network_ConnectionManager.Connections.
    /// </summary>
    List<float> connectionPings = new List<float>();
    List<float> connectionFrameDifference = new List<float>();

    /// <summary>
    /// Stamped when a repeat-init event raised locally arrives; client requests measure their start
    /// delay from it.
    /// </summary>
    float serverTimeWhenCountStarted;
    float waitForPlayersTimeOut = 10.0f;

    int powerupBoltSeed;
    int entityBoltSeed;

    LevelManager levelManager;
    LoadThemeEvent lastLoadThemeEvent;
    /// <summary>
    /// While true, level, theme and preload relays return early; cleared in OnLevelFinishLoading.
    /// </summary>
    bool forceLoading = false;

    public void Awake()
    {
        levelManager = FindObjectOfType<LevelManager>();
    }

    /// <summary>
    /// Keeps this listener across Bolt shutdown and restart, so subscriptions are redone on each
    /// BoltStartDone and removed on each BoltShutdownBegin.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    // Callbacks
    public override void BoltStartDone()
    {
        // Only a server or single-player session subscribes; some events are on the instance and
        // some are static on LevelManager.
        if (BoltNetwork.IsServer || BoltNetwork.IsSinglePlayer)
        {
            levelManager.OnLoadNewScene += OnLevelManagerLoadLevel;
            LevelManager.OnThemeChanged += OnLevelManagerLoadTheme;
            levelManager.OnThemePreloadStart += SendPreloadThemeEvent;
            levelManager.OnDebugForceLoadLevelBegin += OnDebugForceLoadLevelBegin;
            LevelManager.OnDebugForceLoadLevelEnd += OnDebugForceLoadLevelEnd;
            LevelManager.OnLevelFinishLoading += OnLevelFinishLoading;
        }
    }

    public override void BoltShutdownBegin(AddCallback registerDoneCallback)
    {
        // Same condition as in BoltStartDone so that exactly what was added gets removed.
        if (BoltNetwork.IsServer || BoltNetwork.IsSinglePlayer)
        {
            levelManager.OnLoadNewScene -= OnLevelManagerLoadLevel;
            LevelManager.OnThemeChanged -= OnLevelManagerLoadTheme;
            levelManager.OnThemePreloadStart -= SendPreloadThemeEvent;
            levelManager.OnDebugForceLoadLevelBegin -= OnDebugForceLoadLevelBegin;
            LevelManager.OnDebugForceLoadLevelEnd -= OnDebugForceLoadLevelEnd;
            LevelManager.OnLevelFinishLoading -= OnLevelFinishLoading;
        }
    }

    /// <summary>
    /// Brings one joining connection up to date with the current and preloaded theme;
    /// Network_LevelManagerController's InitializeLevelManagerEvent handler consumes it.
    /// </summary>
    public void SendInitializeEvents(BoltConnection connection)
    {
        InitializeLevelManagerEvent evnt = InitializeLevelManagerEvent.Create(connection, ReliabilityModes.ReliableOrdered);
        evnt.currentTheme = (int)levelManager.CurrentTheme;
        evnt.nextTheme = (int)LevelManager.PreloadedTheme;
        evnt.Send();
    }

    public void HandleDelayedConnection(BoltConnection connection)
    {
    }

    void OnDebugForceLoadLevelBegin()
    {
        forceLoading = true;
    }

    void OnDebugForceLoadLevelEnd(Theme theme, string path, Theme nextTheme)
    {
        // Carries the server's powerup and entity seeds so clients load the forced level with the
        // same seeds.
        DebugLoadLevel evnt = DebugLoadLevel.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        evnt.Theme = (int)theme;
        evnt.Path = path;
        evnt.PreloadTheme = (int)nextTheme;
        evnt.PowerupSeed = levelManager.PowerupSeed;
        evnt.EntitySeed = levelManager.EntitySeed;
        evnt.Send();
    }

    void OnLevelFinishLoading(Theme theme, string level)
    {
        if (forceLoading)
        {
            forceLoading = false;
        }
    }

    /// <summary>
    /// Client side of the debug load: seeds are applied before the load call, then the next theme
    /// is preloaded.
    /// </summary>
    public override void OnEvent(DebugLoadLevel evnt)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
        {
            Debug.Log("DebugLoadLevelEvnt: " + (Theme)evnt.Theme + " | " + evnt.Path + " | " + (Theme)evnt.PreloadTheme + "</color>");
        }
        levelManager.PowerupSeed = evnt.PowerupSeed;
        levelManager.EntitySeed = evnt.EntitySeed;
        levelManager.DebugLoadLevel((Theme)evnt.Theme, evnt.Path, false);
        levelManager.PreloadThemeAssets((Theme)evnt.PreloadTheme);
    }

    void Update()
    {

    }

    public override void OnEvent(ClientLoadedTheme evnt)
    {
        clientsDoneLoadingTheme++;
    }

    public override void OnEvent(LoadedLevelEvent evnt)
    {        
        clientsDoneLoadingLevel++;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
        {
            Debug.Log("LoadedLevelEvent - There are " + clientsDoneLoadingLevel + Network_ConnectionManager.PlayersWhoAreReady + " Clients ready");
        }
        CheckIfClientsDoneLoadingLevel();
    }
    
    /// <summary>
    /// A null RaisedBy means the server raised it locally, which restarts the timer and replies to
    /// itself. Example: stamped at 100.0, a client request at 100.4 gets StartDelay 0.4. The local
    /// call gets 0.
    /// </summary>
    public override void OnEvent(EntityRepeatInitEvent evnt)
    {
        BoltConnection connection = evnt.RaisedBy;
        if (connection == null)
        {
            serverTimeWhenCountStarted = BoltNetwork.ServerTime;
        }

        float startDelay = Mathf.Abs(BoltNetwork.ServerTime - serverTimeWhenCountStarted);

        EntityInitEvent anEvent;

        if (connection == null)
        {
            anEvent = EntityInitEvent.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
        }
        else
        {
            anEvent = EntityInitEvent.Create(connection, ReliabilityModes.ReliableOrdered);
        }
        anEvent.StartDelay = startDelay;
        // Unity's integer Range excludes the upper bound, so values run from 0 to 999998.
        anEvent.RandomNumber = UnityEngine.Random.Range(0, 999999);
        anEvent.Send();
    }

    void LoadNextLevel()
    {
        // Connection stats are gathered only with remote peers; counters are zeroed after the load
        // call.
        if (!BoltNetwork.IsSinglePlayer)
        {
            UpdateConnectionInfo();
        }
        levelManager.LoadLevelData();
        ResetCounters();
    }

    void OnLevelManagerLoadLevel(Theme theme)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
        {
            Debug.Log("OnLevelManagerLoadLevel");
        }
        // Only a multiplayer server that is not force loading sends the level path and seeds.
        if (BoltNetwork.IsClient || BoltNetwork.IsSinglePlayer || forceLoading)
        {
            return;
        }

        LoadLevelEvent anEvent = LoadLevelEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        anEvent.LevelName = levelManager.GetLevelPath(levelManager.LevelToLoad);
        // Always sent with game mode off and mode 0.
        anEvent.PlayGameMode = false;
        anEvent.GameMode = 0;
        anEvent.PowerupSeed = levelManager.PowerupSeed;
        anEvent.EntitySeed = levelManager.EntitySeed;
        anEvent.Send();
    }

    void OnLevelManagerLoadTheme(Theme theme)
    {
        // The outer check leaves only a connected multiplayer session; within it, only the server
        // sends and remembers the event.
        if (!BoltNetwork.IsConnected || BoltNetwork.IsSinglePlayer || forceLoading)
        {
            return;
        }

        if (BoltNetwork.IsServer)
        {
            LoadThemeEvent loadThemeEvent = LoadThemeEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
            loadThemeEvent.Theme = (int)levelManager.CurrentTheme;
            loadThemeEvent.Send();
            lastLoadThemeEvent = loadThemeEvent;
        }
    }

    void LoadLobby()
    {
        ResetCounters();
        LoadLobbyEvent anEvent = LoadLobbyEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        // The winner is always sent as 0.
        anEvent.Winner = 0;
        anEvent.Send();
    }

    void ChooseNextTheme()
    {
        levelManager.ChooseNextTheme();
        SendPreloadThemeEvent();
    }

    /// <summary>
    /// Parameterless overload matching the preload-start event; it broadcasts to all clients. By C#
    /// overload rules a call with no arguments binds here, so the overload below is reached only
    /// when a connection is passed.
    /// </summary>
    void SendPreloadThemeEvent()
    {
        if (!BoltNetwork.IsConnected || BoltNetwork.IsSinglePlayer || forceLoading)
        {
            return;
        }

        if (BoltNetwork.IsServer)
        {
            PreloadThemeEvent evnt = PreloadThemeEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
            evnt.Theme = (int)levelManager.NewTheme.Theme;
            evnt.Send();
        }
    }

    public void SendPreloadThemeEvent(BoltConnection connection = null)
    {
        if (!BoltNetwork.IsConnected || BoltNetwork.IsSinglePlayer || forceLoading)
        {
            return;
        }

        // Clients fall through silently; only the server sends preloads.
        if (BoltNetwork.IsServer)
        {
            PreloadThemeEvent evnt = PreloadThemeEvent.Create(connection, ReliabilityModes.ReliableOrdered);
            evnt.Theme = (int)levelManager.NewTheme.Theme;
            evnt.Send();
        }
    }

    void StartCountdown()
    {
    }

    /// <summary>
    /// Example: ServerFrame 1200 and RemoteFrame 1185 record a frame difference of 15 for that
    /// connection.
    /// </summary>
    void UpdateConnectionInfo()
    {
        List<BoltConnection> connections = Network_ConnectionManager.Connections;

        connectionPings.Clear();
        connectionFrameDifference.Clear();

        for (int i = 0; i < connections.Count; i++) {
            connectionPings.Add(connections[i].PingNetwork);
            connectionFrameDifference.Add(Mathf.Abs(BoltNetwork.ServerFrame - connections[i].RemoteFrame));
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
            {
                Debug.Log("Connection " + i + " Ping: " + connectionPings[i]);
                Debug.Log("Connection " + i + " Frame Difference: " + connectionFrameDifference[i]);
            }
        }
    }

    void ResetCounters()
    {
        clientsDoneLoadingLevel = 0;
        clientsDoneLoadingTheme = 0;
        clientsDoneCountingDown = 0;
    }

    public void CheckIfClientsDoneLoadingLevel()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
        {
            Debug.Log("Checking if Client is done loading level...");
        }

        // Lobby themes never finish through here. Example: with 3 ready players, the third
        // LoadedLevelEvent brings the count to 3 and finishes. Resetting to 0 then starts a new
        // tally; with 0 ready players the first check passes at once.
        if (levelManager.CurrentTheme != Theme.MAINLOBBY && levelManager.CurrentTheme != Theme.WINLOBBY && clientsDoneLoadingLevel >= Network_ConnectionManager.PlayersWhoAreReady)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
            {
                Debug.Log("  - All Players are ready");
            }
            levelManager.FinishLevelLoadSequence();
            clientsDoneLoadingLevel = 0;
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
            {
                Debug.Log("   - Not done");
            }
        }
    }

    public void ResetLevelManager()
    {
        levelManager.ResetLevelManager();
    }
}
