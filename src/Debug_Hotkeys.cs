/*
 * Debug hotkey overlay: while L is held and the DEBUG_MENU feature is on, Update raises a flag
 * that shows the cursor, the hotkey UI and the history panel, and routes key presses through
 * CheckInput to the action methods below. Scene components are looked up once in Start and reused,
 * except in DamageAllTanks, which searches again. Most actions report through WriteToUI, which
 * adds a short-lived line to the history panel. The actions are public, and several of them have
 * no hotkey in CheckInput, such as the camera, music, motor shake and record mode actions.
 */
using Bolt;
using TMPro;
using UnityEngine;

public class Debug_Hotkeys : MonoBehaviour
{
    #region private variables
    /// <summary>
    /// True only between L going down and L coming up. It gates CheckInput and drives CheckUI every
    /// frame.
    /// </summary>
    private bool showingHotkeys = false;
    [SerializeField]
    private GameObject uiElement = null;

    // dirty array of all components required to find
    private TankSpawner tankSpawner;
    private LevelManager levelManager;
    private ScoreContainer scoreContainer;
    private ReadyUpManager readyUpManager;
    private TankBehaviour[] tankBehaviours;
    private PickUpUI[] pickupUIs;
    private InitBolt initBoltScript;
    private Network_ConnectionManager networkConnectionManager;
    [SerializeField]
    private GameObject IDPuncher = null;
    [SerializeField]
    private GameObject pingSimulation = null;
    [SerializeField]
    private BoolVariable globalUIToggler = null;
    [SerializeField]
    private CanvasGroup uiMasterGroup = null;
    [SerializeField]
    private GameObject lobbyController = null;
    [SerializeField]
    private NetworkStats networkStats = null;
    [SerializeField]
    private MusicManager musicManager = null;
    [SerializeField]
    private CameraStrategyManager cameraStrategyManager = null;
    private CameraStrategy_SingleTarget cameraStrategySingleTarget = null;
    private CameraStrategy_MultipleTargets cameraStrategyMultipleTargets = null;
    private CameraStrategy_FreeCam cameraStrategyFreeCam = null;

    [SerializeField]
    private TextMeshProUGUI hotkeyUITextPrefab = null;
    [SerializeField]
    private Transform hotkeyHistoryPanel = null;
    /// <summary>
    /// When false, WriteToUI returns at once, so actions still run but leave no history line.
    /// ToggleDebugUIMessages flips it.
    /// </summary>
    private bool showDebugMessages = true;
    #endregion

    #region private methods
    private void Start()
    {
        //// get components
        tankSpawner = FindObjectOfType<TankSpawner>();
        levelManager = FindObjectOfType<LevelManager>();
        scoreContainer = FindObjectOfType<ScoreContainer>();
        readyUpManager = FindObjectOfType<ReadyUpManager>();
        tankBehaviours = FindObjectsOfType<TankBehaviour>();
        pickupUIs = FindObjectsOfType<PickUpUI>();
        initBoltScript = FindObjectOfType<InitBolt>();
        networkConnectionManager = FindObjectOfType<Network_ConnectionManager>();

        // The three camera strategies are read from the serialized manager's GameObject, so they
        // must sit on that object for the camera actions to reach them.
        cameraStrategySingleTarget = cameraStrategyManager.GetComponent<CameraStrategy_SingleTarget>();
        cameraStrategyMultipleTargets = cameraStrategyManager.GetComponent<CameraStrategy_MultipleTargets>();
        cameraStrategyFreeCam = cameraStrategyManager.GetComponent<CameraStrategy_FreeCam>();

        // Start with the ping simulation, history panel and hotkey UI hidden, matching
        // showingHotkeys being false.
        pingSimulation.SetActive(false);
        hotkeyHistoryPanel.gameObject.SetActive(false);
        uiElement.SetActive(false);

        // An empty inspector slot falls back to a scene search.
        if (musicManager == null)
        {
            musicManager = FindObjectOfType<MusicManager>();
        }
    }

    private void Update()
    {
        // While the feature is off nothing below runs, including the L press and release handling.
        if (!Debug_FeatureSelect.FeatureEnabled(Debug_FeatureSelect.Feature.DEBUG_MENU))
        {
            return;
        }

        // Releasing L also closes the ping simulation, so that panel never stays open once the
        // menu is closed.
        if (Input.GetKeyDown(KeyCode.L))
        {
            Cursor.visible = true;
            showingHotkeys = true;
        }
        else if (Input.GetKeyUp(KeyCode.L))
        {
            Cursor.visible = false;
            showingHotkeys = false;
            pingSimulation.SetActive(false);
        }
        // CheckInput runs every frame while L is held. It uses GetKeyDown, so each other key fires
        // once per press.
        if (showingHotkeys)
        {
            CheckInput();
        }

        // CheckUI sets both panels from showingHotkeys every frame, not only when the flag
        // changes.
        if (uiElement != null)
        {
            CheckUI();
        }
    }

    private void CheckUI()
    {
        if (showingHotkeys)
        {
            uiElement.SetActive(true);
            hotkeyHistoryPanel.gameObject.SetActive(true);
        }
        else
        {
            uiElement.SetActive(false);
            hotkeyHistoryPanel.gameObject.SetActive(false);
        }
    }

    private void CheckInput()
    {
        // The else-if chain lets at most one of these actions fire per frame. The key tested first
        // wins, so pressing H and Y together spawns only the player tank.
        if (Input.GetKeyDown(KeyCode.H))
        {
            SpawnPlayerTank();
        }
        else if (Input.GetKeyDown(KeyCode.Y))
        {
            SpawnBotTank();
        }
        else if (Input.GetKeyDown(KeyCode.K))
        {
            ToggleScoreUI();
        }
        else if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            ReadyAllTanks();
        }
        else if (Input.GetKeyDown(KeyCode.U))
        {
            DamageAllTanks();
        }
        else if (Input.GetKeyDown(KeyCode.T))
        {
            ToggleGlobalUI();
        }
        else if (Input.GetKeyDown(KeyCode.P))
        {
            TogglePickupUI();
        }
        else if (Input.GetKeyDown(KeyCode.M))
        {
            TogglePingPacketLossUI();
        }
        else if (Input.GetKeyDown(KeyCode.S))
        {
            ToggleNetworkStats();
        }
        else if (Input.GetKeyDown(KeyCode.I))
        {
            ToggleTankInvulnerability();
        }
        else if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            ToggleLobbyController();
        }
        else if (Input.GetKeyDown(KeyCode.F1))
        {
            ToggleLevelRepeat();
        }
        else if (Input.GetKeyDown(KeyCode.F2))
        {
            ToggleThemeRepeat();
        }
        else if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            ToggleALLUI();
        }

        // The network keys are tested apart from the chain above, so one of them can fire in the
        // same frame as a general action. Alpha1 and Alpha2 work only in single player, and Alpha4
        // works only when running as online server or client.
        if (InitBolt.boltState == InitBolt.BoltState.RunningSinglePlayer)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                CreateServer();
            }
            else if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                ShowIDPuncher();
            }
        }
        else if (InitBolt.boltState == InitBolt.BoltState.RunningOnlineServer ||
                 InitBolt.boltState == InitBolt.BoltState.RunningClient)
        {
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                QuitToLobby();
            }
        }
    }
    #endregion

    #region button actions

    public void SpawnBotTank()
    {
        // Does nothing when the BOTS feature is off, and writes no history line in either case.
        if (Debug_FeatureSelect.FeatureEnabled(Debug_FeatureSelect.Feature.BOTS))
        {
            tankSpawner.DebugSpawnNPCTank();
        }
    }

    public void RemoveBotTank()
    {
        tankSpawner.DebugRemoveNPCTank();
    }

    public void ToggleAllowBotShooting()
    {
        NPCTank_Shooting.allowShooting = !NPCTank_Shooting.allowShooting;
        WriteToUI("Allow bot shooting: " + NPCTank_Shooting.allowShooting);
    }

    public void ToggleScoreUI()
    {
        if (scoreContainer != null)
        {
            WriteToUI("Toggle score display on/off");
            scoreContainer.DebugShowScore();
        }
    }

    public void SpawnPlayerTank()
    {
        if (tankSpawner != null)
        {
            WriteToUI("Spawn Player Tank");
            TankSpawner.DebugSpawnTanks();
        }
    }

    public void RemovePlayerTank()
    {
        if (tankSpawner != null)
        {
            WriteToUI("Remove Player Tank");
            tankSpawner.DebugDespawnTanks();
        }
    }

    public void TogglePingPacketLossUI()
    {
        if (InitBolt.boltState == InitBolt.BoltState.RunningSinglePlayer)
        {
            // Toggles only in single player, and in any other state the key has no effect. Update
            // also forces the panel off when L is released.
            pingSimulation.SetActive(!pingSimulation.activeSelf);
        }
    }

    public void ToggleALLUI()
    {
        // Only an alpha of exactly 1 counts as visible: 1 becomes 0, while 0 or 0.5 become 1.
        uiMasterGroup.alpha = uiMasterGroup.alpha == 1 ? 0 : 1;
    }

    public void ToggleThemeRepeat()
    {
        // The bool returned by LevelManager's static toggle is echoed to the history.
        bool result = LevelManager.ToggleRepeatTheme();
        WriteToUI("Repeat theme " + result);
    }

    public void ToggleLevelRepeat()
    {
        bool result = LevelManager.ToggleRepeatLevel();
        WriteToUI("Repeat level " + result);
    }

    public void ToggleLobbyController()
    {
        // The message reads activeSelf after the flip, so it reports the new state.
        lobbyController.SetActive(!lobbyController.activeSelf);
        WriteToUI("Toggle lobby controller: " + lobbyController.activeSelf);
    }

    public void ToggleTankInvulnerability()
    {
        // The message prints the negation of debugTakeDamage, so it reads True right after
        // debugTakeDamage has been set to false.
        TankBehaviour.debugTakeDamage = !TankBehaviour.debugTakeDamage;
        WriteToUI("Invulnerable tanks: " + !TankBehaviour.debugTakeDamage);
    }

    public void ToggleGlobalUI()
    {
        globalUIToggler.Variable = !globalUIToggler.Variable;
        WriteToUI("Toggle all UI " + globalUIToggler.Variable);
    }

    private void WriteToUI(string text)
    {
        if (!showDebugMessages)
        {
            return;
        }

        // Each message is a new prefab instance parented to the history panel and moved to first
        // sibling, so the newest line sits on top. Destroy with 1.4 s removes it on its own, so
        // the panel only holds messages from the last 1.4 seconds.
        TextMeshProUGUI hotkeyPanel = Instantiate(hotkeyUITextPrefab, hotkeyHistoryPanel);
        hotkeyPanel.text = text;
        hotkeyPanel.transform.SetAsFirstSibling();
        Destroy(hotkeyPanel.gameObject, 1.4f);
    }

    public void ReadyAllTanks()
    {
        readyUpManager.DebugToggleReady();
        WriteToUI("Ready all tanks");
    }

    public void TogglePickupUI()
    {
        // Uses the array captured in Start, so PickUpUI objects created later are not toggled.
        foreach (PickUpUI pickUpUI in pickupUIs)
        {
            pickUpUI.ToggleDisplay();
        }

        WriteToUI("Toggle pickup UI ");
    }

    public void DamageAllTanks()
    {
        // Searches the scene again instead of using the Start cache, so tanks spawned since then,
        // for example with H or Y, are included.
        tankBehaviours = FindObjectsOfType<TankBehaviour>();

        if (tankBehaviours.Length > 0)
        {
            foreach (TankBehaviour tank in tankBehaviours)
            {
                // Each tank takes 10 hitpoint damage attributed to Players.NONE, with the Hazard
                // weapon ID and a zero vector.
                tank.Damage(new Damage(10f, Players.NONE, Hazard.weaponID, Damage.DamageType.HITPOINT, Vector3.zero));
            }
        }

        WriteToUI("Damage all tanks with 10hp");
    }

    #endregion

    #region networking methods

    public void CreateServer()
    {
        initBoltScript.CreateServer();
    }

    public void ShowIDPuncher()
    {
        if (IDPuncher != null)
        {
            IDPuncher.gameObject.SetActive(true);
        }
    }

    public void QuitToLobby()
    {
        networkConnectionManager.OnQuitToLobby();
    }

    public void ToggleNetworkStats()
    {
        networkStats.ToggleStatsUI();
    }

    public void ToggleMusic()
    {
        musicManager.ToggleMusic();
    }

    public void ToggleDebugUIMessages()
    {
        showDebugMessages = !showDebugMessages;
    }

    public void ChangeGlobalMotorShake(float value)
    {
        // Adds a signed step and clamps the result to [0, 1]: 0.9 + 0.25 gives 1.0, and 0.1 - 0.25
        // gives 0.
        MotorShake.globalMultiplier = Mathf.Clamp(MotorShake.globalMultiplier + value, 0.0f, 1.0f);
        WriteToUI("New motor shake multiplier (" + MotorShake.globalMultiplier + ")");
    }

    public void ToggleCompareWithCmdRecord()
    {
        LocalPlayerInput.compareWithCommandRecord = !LocalPlayerInput.compareWithCommandRecord;
        WriteToUI("Compare with cmd record: " + LocalPlayerInput.compareWithCommandRecord);
    }
    #endregion

    #region camera controls

    public void CameraSingleTargetWithoutBounds()
    {
        cameraStrategyManager.SwitchToSingleIgnoreBoundsTargetStyle();
    }

    public void CameraSingleTargetWithBounds()
    {
        cameraStrategyManager.SwitchToSingleTargetStyleWithBounds();
    }

    public void CameraSingleTargetNextTarget()
    {
        cameraStrategySingleTarget.NextTarget(false);
    }

    public void CameraSingleTargetLock()
    {
        cameraStrategySingleTarget.ToggleLockCamera();
    }

    public void CameraFreeTargeted()
    {
        cameraStrategyManager.SwitchToTargetedFreeCam();
    }

    public void CameraFreeTargetNextTarget()
    {
        cameraStrategyFreeCam.NextTarget(false);
    }

    public void CameraFreeLock()
    {
        cameraStrategyFreeCam.ToggleLockCamera();
    }

    public void CameraFreeNoTarget()
    {
        cameraStrategyManager.SwitchToFreeCam();
    }

    public void CameraMultipleTargets()
    {
        cameraStrategyManager.SwitchToMultiplieTargetStyle();
    }
    #endregion

    /// <summary>
    /// A one-way switch: it turns music off, sets the master UI group's alpha to 0 and disables the
    /// lobby controller. Nothing here restores them, but ToggleALLUI and ToggleLobbyController flip
    /// the last two back.
    /// </summary>
    public void ToggleRecordMode()
    {
        musicManager.SetMusicToggle(false);
        uiMasterGroup.alpha = 0;
        lobbyController.SetActive(false);

    }
}
