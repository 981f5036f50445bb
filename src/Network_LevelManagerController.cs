/*
 * Receives the server's level events and applies them to the local LevelManager, then reports back
 * when a level has loaded or a theme has preloaded. OnSceneLoaded is subscribed on every role, and
 * the handler itself filters out the server and lobbies. The theme-preload callback is subscribed
 * only on clients. Subscriptions start in BoltStartDone and end in BoltShutdownBegin.
 */
using Bolt;
using UnityEngine;

public class Network_LevelManagerController : GlobalEventListener
{
    LevelManager levelManager;

    void Awake()
    {
        levelManager = FindObjectOfType<LevelManager>();
    }

    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    // Callbacks

    public override void BoltStartDone()
    {
        levelManager.OnSceneLoaded += OnLevelLoadDone;
        if (BoltNetwork.IsClient)
        {
            levelManager.OnThemePreloadDone += OnThemePreloadDone;
        }
    }

    public override void BoltShutdownBegin(AddCallback registerDoneCallback)
    {
        levelManager.OnSceneLoaded -= OnLevelLoadDone;
        // Removal relies on IsClient having the same value as at start, mirroring the
        // subscription.
        if (BoltNetwork.IsClient)
        {
            levelManager.OnThemePreloadDone -= OnThemePreloadDone;
        }
    }

    public override void OnEvent(LoadThemeEvent evnt)
    {
        // The win lobby goes through the lobby transition coroutine; any other theme number is
        // only logged before ChangeTheme runs.
        if (evnt.Theme == (int)Theme.WINLOBBY)
        {
            levelManager.StartCoroutine(levelManager.LobbyTransition(Theme.WINLOBBY, true));
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
            {
                Debug.Log("CLIENT: Set Theme - " + (Theme)evnt.Theme);
            }
            levelManager.ChangeTheme();
        }
    }

    public override void OnEvent(LoadLevelEvent evnt)
    {
        // Looked up again when the cached reference is null, which in Unity includes a destroyed
        // object.
        if (levelManager == null)
        {
            levelManager = FindObjectOfType<LevelManager>();
        }

        // Seeds are set before the load so the client uses the server's values.
        levelManager.PowerupSeed = evnt.PowerupSeed;
        levelManager.EntitySeed = evnt.EntitySeed;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
        {
            Debug.Log("CLIENT: Load Level - " + evnt.LevelName);
        }
        levelManager.LoadLevelWithLevelPath(evnt.LevelName);
    }

    public override void OnEvent(LoadLobbyEvent evnt)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
        {
            Debug.Log("OnLoadLobbyEvent");
        }
        // StartCoroutine runs the transition up to its first yield, so ForceTheme follows that
        // first step rather than the whole transition.
        levelManager.StartCoroutine(levelManager.LobbyTransition(Theme.WINLOBBY, true));
        levelManager.ForceTheme(Theme.WINLOBBY);
    }

    public override void OnEvent(PreloadThemeEvent evnt)
    {
        if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_LEVELMANAGER))
        {
            Debug.Log("PreloadThemeEvent: " + evnt.Theme);
        }
        levelManager.PreloadThemeAssets((Theme)evnt.Theme);
    }

    public override void OnEvent(InitializeLevelManagerEvent evnt)
    {
        Theme currentTheme = (Theme)evnt.currentTheme;
        Theme nextTheme = (Theme)evnt.nextTheme;
        // Lobbies only preload the next theme; a gameplay theme is loaded, changed to and followed
        // by a preload.
        if (currentTheme != Theme.MAINLOBBY && currentTheme != Theme.WINLOBBY)
        {
            levelManager.LoadChangeAndPreloadNextTheme(currentTheme, nextTheme);
        }
        else
        {
            levelManager.PreloadThemeAssets(nextTheme);
        }
    }

    void OnLevelLoadDone(Theme activeTheme)
    {
        // Only a connected client in a non-lobby theme reports, feeding the server's
        // clientsDoneLoadingLevel count.
        if (!BoltNetwork.IsConnected || activeTheme == Theme.WINLOBBY || activeTheme == Theme.MAINLOBBY)
        {
            return;
        }

        if (BoltNetwork.IsServer)
        {
            return;
        }

        LoadedLevelEvent evnt = LoadedLevelEvent.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
        evnt.Send();
    }

    void OnThemePreloadDone()
    {
        // Subscribed only on clients, but checked again here before ClientLoadedTheme is sent to
        // the server.
        if (!BoltNetwork.IsConnected || BoltNetwork.IsServer)
        {
            return;
        }

        if (BoltNetwork.IsClient)
        {
            ClientLoadedTheme evnt = ClientLoadedTheme.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
            evnt.Send();
        }
    }
}
