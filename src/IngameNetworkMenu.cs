/*
 * Drives the in-game lobby menu, switching among the empty, local and online lobby containers. It
 * reacts to Bolt state, connection results, level loads and the player's choices on mode
 * selectors. Start subscribes to selector, tank-list, InitBolt, ID-input and level-loading events,
 * and OnDestroy removes the same subscriptions. ChangeMenu is the one place that records
 * menuState, toggles the containers, sets GameManager.networkState for LOCAL and ONLINE, and
 * broadcasts OnMenuStateChanged. Selections either start a server, quick join, open ID entry, or
 * run a coroutine that clears tanks, plays a glitch effect and then changes lobby. Time spent in
 * ONLINE builds up in Update and is sent to analytics when an online option is picked.
 */
using System.Collections;
using System.Collections.Generic;

using Rewired;
using UnityEngine;

using Tanknarok.Analytics;

using static TanknarokDebug;

public class IngameNetworkMenu : Bolt.GlobalEventListener
{
    [Header("Selectors")]
    [SerializeField]
    private List<Network_ModeSelection> modeSelectors = new List<Network_ModeSelection>();

    [Header("Visual containers")]
    [SerializeField]
    private GameObject emptyLobbyParent = null;
    [SerializeField]
    private GameObject localLobbyParent = null;
    [SerializeField]
    private GameObject onlineLobbyParent = null;
    [SerializeField]
    private FaderController fader = null;

    [Header("JoinWithID")]
    [SerializeField]
    private NumberInputFieldManager IDPuncher = null;

    [Header("Other")]
    [SerializeField]
    private TankPropertiesList tankList = null;
    [SerializeField]
    private InitBolt initBolt = null;
    [SerializeField]
    private float timeOffset = 0.05f;

    CameraScreenFXBehaviour screenFX;
    private Camera mainCamera;
    /// <summary>
    /// True while ChangeLobbyTransition runs, so a second lobby selection cannot start another
    /// transition on top of it.
    /// </summary>
    private bool lobbyTransitionInProgress;

    public enum MenuState : int
    {
        EMPTY,
        LOCAL,
        ONLINE,
        NONE
    }
    /// <summary>
    /// Written only by ChangeMenu. Update reads it to decide whether to count online time.
    /// </summary>
    private MenuState menuState;

    /// <summary>
    /// Reset to zero each time ONLINE is entered and grown by Update while ONLINE stays active.
    /// </summary>
    private float timeSpentInOnlineSelection;

    public static System.Action<MenuState> OnMenuStateChanged;

    private void Start()
    {
        for (int i = 0; i < this.modeSelectors.Count; ++i)
        {
            Network_ModeSelection modeSelection = this.modeSelectors[i];
            modeSelection.OnSelected += this.OnSelectionMade;
            modeSelection.OnDeselected += this.OnDeselected;
            // Each selector's ID is its list index. ToggleModeSelector compares against this value
            // through its ignore argument.
            modeSelection.ID = i;

            modeSelection.ToggleActive(true);
        }

        this.tankList.OnTankAdded += this.OnTankAdded;
        this.tankList.OnTankRemoved += this.OnTankRemoved;

        this.mainCamera = Camera.main;

        InitBolt.OnInitializerStateChanged += this.OnInitializerStateChanged;
        InitBolt.OnConnectionStateChanged += this.OnConnectionStateChanged;
        InitBolt.OnBoltStateChanged += this.OnBoltStateChanged;

        this.IDPuncher.OnInputFinished += this.OnEnterIDDone;
        this.IDPuncher.OnInputCancelled += this.OnEnterIDCancelled;

        LevelManager.OnLevelFinishLoading += this.OnLevelFinishedLoading;

        // The menu always opens in EMPTY, with ID entry hidden, until events change it.
        this.ChangeMenu(MenuState.EMPTY);
        this.IDPuncher.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        this.tankList.OnTankAdded -= this.OnTankAdded;
        this.tankList.OnTankRemoved -= this.OnTankRemoved;
        InitBolt.OnInitializerStateChanged -= this.OnInitializerStateChanged;
        InitBolt.OnConnectionStateChanged -= this.OnConnectionStateChanged;
        InitBolt.OnBoltStateChanged -= this.OnBoltStateChanged;
        LevelManager.OnLevelFinishLoading -= this.OnLevelFinishedLoading;

        this.IDPuncher.OnInputFinished -= this.OnEnterIDDone;
        this.IDPuncher.OnInputCancelled -= this.OnEnterIDCancelled;

        for (int i = 0; i < this.modeSelectors.Count; ++i)
        {
            Network_ModeSelection modeSelection = this.modeSelectors[i];
            modeSelection.OnSelected -= this.OnSelectionMade;
            modeSelection.OnDeselected -= this.OnDeselected;
        }
    }

    #region EventListeners
    private void OnLevelFinishedLoading(Theme newTheme, string level)
    {
        // Returning to the main lobby shows EMPTY while running an online server, and LOCAL in
        // every other Bolt state.
        if (newTheme == Theme.MAINLOBBY)
        {
            if (InitBolt.boltState == InitBolt.BoltState.RunningOnlineServer)
            {
                this.ChangeMenu(MenuState.EMPTY);
            }
            else
            {
                this.ChangeMenu(MenuState.LOCAL);
            }
        }
        else if (newTheme == Theme.WINLOBBY)
        {
            this.ChangeMenu(MenuState.EMPTY);
        }
        else
        {
            if (IsLogLevelActive(LogCategory.INGAMENETWORKMENU))
            {
                Debug.Log("Change to empty lobby");
            }
            // Any theme other than the two lobbies hides all three containers.
            this.ChangeMenu(MenuState.NONE);
        }

    }

    private void OnBoltStateChanged(InitBolt.BoltState boltState)
    {
        if(IsLogLevelActive(LogCategory.INGAMENETWORKMENU))
        {
            Debug.Log("Ingame Network Menu OnBoltStateChanged: " + boltState);
        }

        // Other Bolt states leave the menu as it is.
        if(boltState == InitBolt.BoltState.RunningSinglePlayer)
        {
            this.ChangeMenu(MenuState.LOCAL);
        }
        else if(boltState == InitBolt.BoltState.RunningOnlineServer)
        {
            this.ChangeMenu(MenuState.EMPTY);
        }
    }

    private void OnInitializerStateChanged(InitBolt.InitializerState initializerState)
    {
        if (initializerState == InitBolt.InitializerState.Started)
        {
            // Once the initializer reports Started, the ID entry is closed.
            if (this.IDPuncher.gameObject.activeSelf)
            {
                this.IDPuncher.gameObject.SetActive(false);
            }

            if (IsLogLevelActive(LogCategory.INGAMENETWORKMENU))
            {
                Debug.Log("Ingame Network Menu STARTED");
            }
        }
    }

    private void OnConnectionStateChanged(InitBolt.ConnectionState newConnectionState)
    {
        // A failed join-by-ID reopens the ID entry so another ID can be typed.
        if (InitBolt.initializerState == InitBolt.InitializerState.AttemptJoinServerViaID
        && newConnectionState == InitBolt.ConnectionState.CONNECTION_FAILED)
        {
            this.IDPuncher.gameObject.SetActive(true);
        }

        // A client that connects gets EMPTY. A connection in any other Bolt state gets ONLINE.
        if (InitBolt.boltState == InitBolt.BoltState.RunningClient && newConnectionState == InitBolt.ConnectionState.CONNECTED)
        {
            this.ChangeMenu(MenuState.EMPTY);
        }
        else if (newConnectionState == InitBolt.ConnectionState.CONNECTED)
        {
            this.ChangeMenu(MenuState.ONLINE);
        }
    }
    #endregion

    #region TankPropertiesListListeners
    private void OnTankAdded(TankPropertiesContent tank)
    {
        // The online lobby entry is hidden as soon as more than one tank exists. For example, 2
        // tanks hide it and 1 shows it.
        if (this.tankList.Variable.Count > 1)
        {
            this.ToggleOnlineTeleporter(false);
        }
        else
        {
            this.ToggleOnlineTeleporter(true);
        }
    }

    private void OnTankRemoved(TankPropertiesContent tank)
    {
        // It is shown again on removal only in single player, once at most one tank is left.
        if (InitBolt.boltState == InitBolt.BoltState.RunningSinglePlayer)
        {
            if (this.tankList.Variable.Count <= 1)
            {
                this.ToggleOnlineTeleporter(true);
            }
        }
    }
    #endregion

    private void ToggleOnlineTeleporter(bool value)
    {
        foreach (var tp in this.modeSelectors)
        {
            if (tp.Mode == Network_ModeSelection.SelectionMode.ENTERONLINELOBBY)
            {
                tp.ToggleActive(value);
                // Only the first ENTERONLINELOBBY selector in the list is toggled.
                break;
            }
        }
    }

    #region IDPunching
    private void OnEnterIDDone(string id)
    {
        this.initBolt.AttemptConnectionWithID(id);
        this.IDPuncher.gameObject.SetActive(false);
    }

    private void OnEnterIDCancelled()
    {
        // Cancelling while a client falls back to a local single-player server.
        if (BoltNetwork.IsClient)
        {
            this.initBolt.StartLocalPlay(InitBolt.InitBoltState.OnStartingSinglePlayerServer);
        }

        this.IDPuncher.gameObject.SetActive(false);
    }
    #endregion

    private void ChangeMenu(MenuState menuState)
    {
        this.menuState = menuState;

        if(IsLogLevelActive(LogCategory.INGAMENETWORKMENU))
        {
            Debug.Log("Ingame Network Menu --> Change to " + menuState);
        }

        switch (menuState)
        {
            case MenuState.EMPTY:
                this.ToggleMenues(true, false, false);
                break;
            case MenuState.LOCAL:
                this.ToggleMenues(false, true, false);
                GameManager.networkState = NetworkState.LOCAL;
                break;
            case MenuState.ONLINE:
                this.ToggleMenues(false, false, true);
                GameManager.networkState = NetworkState.ONLINE;

                this.timeSpentInOnlineSelection = 0.0f;
                break;
            case MenuState.NONE:
                this.ToggleMenues(false, false, false);
                break;
        }

        IngameNetworkMenu.OnMenuStateChanged?.Invoke(menuState);
    }

    private void ToggleMenues(bool emptyLobby, bool localLobby, bool onlineLobby)
    {
        this.emptyLobbyParent.SetActive(emptyLobby);
        this.localLobbyParent.SetActive(localLobby);
        this.onlineLobbyParent.SetActive(onlineLobby);
    }

    private void OnSelectionMade(Network_ModeSelection selector)
    {
        switch (selector.Mode)
        {
            case Network_ModeSelection.SelectionMode.SERVER:
                this.initBolt.CreateServer();
                this.RegisterTimeSpentInOnlineSelectionAnalytics(selector.Mode);
                break;
            case Network_ModeSelection.SelectionMode.QUICK:
                this.initBolt.QuickJoin(true);
                this.RegisterTimeSpentInOnlineSelectionAnalytics(selector.Mode);
                break;
            case Network_ModeSelection.SelectionMode.CODE:
                // ID entry opens only while the navigation menu is not open, and only then is the
                // choice reported.
                if (MenuNavigation.menuState != MenuNavigation.MenuState.OPEN)
                {
                    this.IDPuncher.gameObject.SetActive(true);

                    this.RegisterTimeSpentInOnlineSelectionAnalytics(selector.Mode);
                }
                break;
            case Network_ModeSelection.SelectionMode.ENTERLOCALLOBBBY:
                if (!this.lobbyTransitionInProgress)
                {
                    this.StartCoroutine(this.ChangeLobbyTransition(MenuState.LOCAL));
                }
                break;
            case Network_ModeSelection.SelectionMode.ENTERONLINELOBBY:
                if (!this.lobbyTransitionInProgress)
                {
                    this.StartCoroutine(this.ChangeLobbyTransition(MenuState.ONLINE));
                }
                break;
        }
    }

    private void RegisterTimeSpentInOnlineSelectionAnalytics(Network_ModeSelection.SelectionMode selection)
    {
        Analytics_Manager.RegisterIngameMenuChoice(selection, this.timeSpentInOnlineSelection);
    }
    private void DespawnTanks()
    {
        // Destroys every tank except index 0, going from the end. With 3 tanks it destroys 2 and
        // 1, then despawns 0 instead of destroying it. Index 0 is always read, so the list must
        // hold at least one tank.
        for (int i = this.tankList.Variable.Count -1; i > 0 ; --i)
        {
            Object.Destroy(this.tankList.Variable[i].Tank.gameObject);
        }

        this.tankList.Variable[0].Tank.Despawn();
    }

    private IEnumerator ChangeLobbyTransition(MenuState menuState)
    {
        this.DespawnTanks();

        this.lobbyTransitionInProgress = true;

        yield return new WaitForSeconds(0.5f);

        // The screen effect is looked up on the cached main camera the first time a transition
        // needs it.
        if (this.screenFX == null)
        {
            this.screenFX = this.mainCamera.GetComponent<CameraScreenFXBehaviour>();
        }

        // The glitch stays on for 0.3 s, after a 0.5 s pause that follows despawning.
        this.screenFX.ToggleGlitch(true);

        yield return new WaitForSeconds(0.3f);

        this.screenFX.ToggleGlitch(false);

        // The camera and player one's tank are reset before the new lobby appears, so the new
        // state starts from a clean position.
        this.mainCamera.GetComponentInParent<CameraStrategy_MultipleTargets>().ResetCameraPosition();
        this.tankList.GetTank(Players.PLAYER1).Tank.FullReset();

        this.ChangeMenu(menuState);

        this.lobbyTransitionInProgress = false;
    }

    private void OnDeselected(Network_ModeSelection selector)
    {
        Network_ModeSelection.SelectionMode mode = selector.Mode;
        switch (mode)
        {
            case Network_ModeSelection.SelectionMode.CODE:
                this.IDPuncher.gameObject.SetActive(false);
                break;
        }
    }

    private bool ToggleModeSelector(Network_ModeSelection selector, bool value, bool despawnSelected, int ignore)
    {
        // An ignore of -1 exempts no selector. Otherwise the selector whose ID equals ignore is
        // skipped. It is toggled 1.5 s later only when despawnSelected is true, and the method
        // returns false for it.
        if (ignore == -1 || (ignore != -1 && selector.ID != ignore))
        {
            selector.ToggleOn(value);
            return true;
        }
        else if (despawnSelected)
        {
            this.StartCoroutine(this.ToggleModeSelectorDelayed(selector, value));
        }

        return false;
    }

    private IEnumerator ToggleModeSelectorDelayed(Network_ModeSelection selector, bool value)
    {
        yield return new WaitForSeconds(1.5f);

        selector.ToggleOn(value);
    }

    private void Update()
    {
        if (this.menuState == MenuState.ONLINE)
        {
            // Time is counted only while the online lobby is shown.
            this.timeSpentInOnlineSelection += Time.deltaTime;
        }
    }
}
