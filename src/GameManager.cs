/*
 * Runs the match loop for a networked tank game as one surviving scene object. The first instance
 * to call Initialize wins the static hasBeenCreated flag and becomes the server-level manager;
 * later copies destroy themselves. Level-manager callbacks move the game state between lobby,
 * level transition and playing, and they also drive the loop state. That loop runs
 * WAITING_FOR_PLAYERS, COUNTING_DOWN, PLAYING, ENDING_ROUND and LOADING_NEXT, with each step
 * started as a coroutine from ChangeGameLoopState. Tank-list and tank-death events feed the win
 * and reset checks. Static fields expose the current states, the countdown timing and the spawn
 * order to other code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BoltInternal;
using TMPro;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Reads the static field, so every instance and caller sees the same value.
    /// </summary>
    public GameLoopState GetGameLoopState => gameLoopState;

    private bool playingCopy = true;

    /// <summary>
    /// Wraps the static playing flag. The loop clears it while tanks must stay still and sets it
    /// once movement is allowed.
    /// </summary>
    public static bool Playing
    {
        get => playing;
        set => playing = value;
    }

    #region Properties
    /// <summary>
    /// These states are static and outlive any single instance. ChangeGameState and
    /// ChangeGameLoopState compare against them, so a transition to the current value does nothing.
    /// </summary>
    public static GameState gameState;
    public static GameLoopState gameLoopState;
    public static NetworkState networkState;
    #endregion
        
    #region Serialized fields

    [Header("Tanks")]
    [SerializeField] private TankPropertiesList tankList = default;
    private InputManager inputManager = default;

    [SerializeField] private FloatVariable gameSpeed = default;
    [SerializeField] private TextMeshProUGUI gameStateText = default;
    [SerializeField] private TextMeshProUGUI boltStateText = default;
    [SerializeField] private TextMeshProUGUI activeThemeText = default;
    [SerializeField] private ObjectPoolManager objectPoolManager = default;
    private ScoreManager scoreManager = default;
    [SerializeField] private LevelManager levelManager = default;
    [SerializeField] private TankSpawner tankSpawner = default;
    [SerializeField] private Network_ConnectionManager connectionManager = default;
    [SerializeField] private ReadyUpManager readyUpManager = default;
    private CameraStrategyManager cameraBehaviour = default;    

    [SerializeField] private CountdownUI countDownUI = default;

    [Header("Other")]
    [SerializeField] private MenuNavigation gameMenu = default;

    /// <summary>
    /// Set to 0 when a new scene starts loading and back to 1 once it has loaded.
    /// </summary>
    private float targetGamespeed = 1f;
        
    #region Events
    public Action<GameLoopState> OnGameLoopStateChanged;
    public static Action<GameState> OnGameStateChanged;
    /// <summary>
    /// Holds one cached lambda so that unsubscribing removes the same delegate instance that was
    /// added. A fresh lambda would not match.
    /// </summary>
    private Action<Theme, string> OnLevelFinishedLoading;
    #endregion Events

    #endregion Serialized fields

    #region Private fields

    public enum InitializationLevel {
        CLIENT,
        SERVER
    }
        
    /// <summary>
    /// Picks which handlers get wired. Only SERVER also tracks tank deaths, counts players and
    /// checks win and reset conditions.
    /// </summary>
    private InitializationLevel initLevel = InitializationLevel.CLIENT;

    /// <summary>
    /// Update polls input only while this is true. A destroyed duplicate sets it back to false.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Incremented per subscribed tank and decremented per removed tank.
    /// CalculateTimeBeforeCountdown overwrites it with the tank list count.
    /// </summary>
    public static int numberOfPlayers = 0; 

    #region Timer variables
    public static float timeBeforeTeleporting = 0.2f;
    private static float respawnDelay = 0.4f;
    /// <summary>
    /// Stays infinite until CalculateTimeBeforeCountdown first runs on entering COUNTING_DOWN.
    /// </summary>
    public static float timeBeforeCountdown = Mathf.Infinity;
    private static float inGameRespawnTime = 2f;
    private static float lobbyRespawnTime = 0.55f;
    public static float countdownDuration = 1.5f;
    private float respawnTimer;
    #endregion Timer variables

    [SerializeField] private static bool playing = true;
    /// <summary>
    /// Static singleton marker. BaseInitialize sets it, and OnDestroy clears it only on the
    /// instance that got past BaseInitialize.
    /// </summary>
    private static bool hasBeenCreated = false;

    /// <summary>
    /// Players in the order their tank events were subscribed on the server. A player's index in
    /// this list is its spawn slot.
    /// </summary>
    public static List<Players> spawningOrder = new List<Players>();

    #endregion Private fields

    #region Initialization

    /// <summary>
    /// Entry point for the first-time setup. It must run before anything else, because it creates
    /// the InputManager that the tank-list wiring needs.
    /// </summary>
    public void Initialize()
    {
        initialized = true;

        if (!Debug_FeatureSelect.DebugFeaturesEnabled)
        {
            gameStateText.gameObject.SetActive(false);
            activeThemeText.gameObject.SetActive(false);
            boltStateText.gameObject.SetActive(false);
        }
        
        TagsAndLayersUtil.Initialize();
        // The flag is captured before BaseInitialize, because BaseInitialize sets it to true for
        // the first instance. Reading it afterwards would make the first instance look like a
        // duplicate too.
        bool isDuplicate = hasBeenCreated;
        BaseInitialize();
        // A duplicate has already been destroyed by BaseInitialize. Clearing initialized keeps its
        // Update from polling a null InputManager.
        if (isDuplicate)
        {
            initialized = false;
            return;
        }
        FullInitialize();
    }

    public void NetworkInitialize()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("Gamemanager NetworkInitialize()");
        }

        // initLevel must be set before CommonInitializing, because ListenToTankListEvents reads it
        // to decide whether to add the server-only handlers.
        initLevel = InitializationLevel.CLIENT;
        CommonInitializing();
    }

    public void FullInitialize()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("Gamemanager FullInitialize()");
        }

        initLevel = InitializationLevel.SERVER;

        CommonInitializing();

        // Fetched after wiring. Nothing run during CommonInitializing uses the score manager.
        scoreManager = GetComponent<ScoreManager>();
    }

    private void CommonInitializing()
    {
        boltStateText.text = "BoltNetwork state: " + initLevel.ToString();

        ListenToLevelManagerEvents(true);
        ListenToCountdownEvents(true);
        ListenToTankListEvents(true);
        ListenToReadyUpEvents(true);
        ListenToQuitEvents(true);
        ListenToBoltInitEvents(true);
        ListenToMenuEvents(true);
    }

    /// <summary>
    /// Switches between client and server wiring. The loop state is forced to PLAYING even when the
    /// level is unchanged.
    /// </summary>
    public void ReInitialize(InitializationLevel newInitLevel)
    {
        ChangeGameLoopState(GameLoopState.PLAYING);
        
        if (newInitLevel == initLevel)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("newInitLevel == initLevel -> return;");
            }
            
            return;
        }
            
        // This runs while initLevel still holds the old level, so the server-only handlers and
        // tank-death subscriptions are removed exactly when they were added.
        DeInitialize();

        switch (newInitLevel)
        {
            case InitializationLevel.CLIENT:
                NetworkInitialize();
                break;
            case InitializationLevel.SERVER:
                FullInitialize();
                break;
        }
    }

    /// <summary>
    /// Mirrors CommonInitializing and removes every subscription it made. Tank-death handlers exist
    /// only at SERVER level, so they are detached only then.
    /// </summary>
    private void DeInitialize()
    {
        ListenToLevelManagerEvents(false);
        ListenToCountdownEvents(false);
        ListenToTankListEvents(false);
        ListenToReadyUpEvents(false);
        ListenToQuitEvents(false);
        ListenToBoltInitEvents(false);
        ListenToMenuEvents(false);

        if (initLevel == InitializationLevel.SERVER)
        {
            UnsubscribeFromTankEvents();
        }
    }

    private void BaseInitialize()
    {
        // A second instance removes its own GameObject and returns before any shared state is
        // touched. Its inputManager stays null, which OnDestroy relies on.
        if (hasBeenCreated)
        {
            Destroy(gameObject);
            return;
        }

        // Assumes the main camera has a parent carrying the camera strategy component.
        cameraBehaviour = Camera.main.transform.parent.GetComponent<CameraStrategyManager>();

        inputManager = new InputManager();
        
        // The detector is created by its field initializer, which runs before any method, so it
        // already exists here.
        controlScemeDetecter.Initialize();

        hasBeenCreated = true;

        // Setting both states gives a fresh game a known start: the lobby, with tanks allowed to
        // play.
        ChangeGameState(GameState.LOBBY);
        ChangeGameLoopState(GameLoopState.PLAYING);

        if (gameSpeed != null)
        {
            gameSpeed.Variable = 1;
        }
    }


    private void ListenToLevelManagerEvents(bool listen)
    {
        // Instance events come from the assigned levelManager, while the remaining events are
        // static on the LevelManager type. A missing reference only logs an error and leaves all
        // of them unwired.
        if (levelManager != null)
        {
            if (listen)
            {
                levelManager.OnLoadNewScene += OnLoadNewScene;
                levelManager.OnSceneLoaded += OnSceneLoaded;
                // The lambda is created once and reused on later re-initializations, so the
                // matching removal always finds it.
                if (OnLevelFinishedLoading == null)
                {
                    OnLevelFinishedLoading = (theme, level) => LevelFinishedLoading();
                }

                LevelManager.OnLevelFinishLoading += OnLevelFinishedLoading;
                LevelManager.OnLevelLoadSequenceDone += LevelLoadSequenceDone;
                LevelManager.OnResetLevelManager += OnResetLevelManager;
                LevelManager.OnThemeChanged += OnThemeChanged;
            }
            else
            {
                levelManager.OnLoadNewScene -= OnLoadNewScene;
                levelManager.OnSceneLoaded -= OnSceneLoaded;
                LevelManager.OnLevelFinishLoading -= OnLevelFinishedLoading;
                LevelManager.OnLevelLoadSequenceDone -= LevelLoadSequenceDone;
                LevelManager.OnResetLevelManager -= OnResetLevelManager;
                LevelManager.OnThemeChanged -= OnThemeChanged;
            }
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.LogError("LevelManager of GameManager not assigned");
            }
        }
    }

    private void ListenToCountdownEvents(bool listen)
    {
        if (countDownUI != null)
        {
            if (listen)
            {
                countDownUI.OnEndCountdown += OnCountdownEnd;
            }
            else
            {
                countDownUI.OnEndCountdown -= OnCountdownEnd;
            }
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.LogError("CountDownUI of GameManager not assigned");
            }
        }
    }

    private void ListenToReadyUpEvents(bool listen)
    {
        if (readyUpManager != null)
        {
            if (listen)
            {
                readyUpManager.OnAllReady += OnAllPlayersReady;
            }
            else
            {
                readyUpManager.OnAllReady -= OnAllPlayersReady;
            }
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.LogError("ReadyUpManager of GameManager not assigned");
            }
        }
    }

    private void ListenToTankListEvents(bool listen)
    {
        // Both client and server levels forward tank additions and removals to input handling.
        if (listen)
        {
            tankList.OnTankAdded += inputManager.AddTank;
            tankList.OnTankRemoved += inputManager.RemoveTank;

            if (initLevel == InitializationLevel.SERVER)
            {
                tankList.OnTankAdded += SubscribeToTankEvents;
                tankList.OnTankRemoved += OnTankRemoved;

                // The counter restarts at zero and is rebuilt from the tanks already present. For
                // example, with three tanks in the list it ends at 3, and on a server host three
                // players are appended to spawningOrder.
                numberOfPlayers = 0;

                foreach (TankPropertiesContent content in tankList.Variable)
                {
                    SubscribeToTankEvents(content);
                }
            }
        }
        else
        {
            tankList.OnTankAdded -= inputManager.AddTank;
            tankList.OnTankRemoved -= inputManager.RemoveTank;

            if (initLevel == InitializationLevel.SERVER)
            {
                tankList.OnTankAdded -= SubscribeToTankEvents;
                tankList.OnTankRemoved -= OnTankRemoved;
            }
        }
    }

    private void ListenToQuitEvents(bool listen)
    {
        if (listen)
        {
            OptionsMenu.OnQuitToLobby += QuitToLobbyFromMenu;
        }
        else
        {
            OptionsMenu.OnQuitToLobby -= QuitToLobbyFromMenu;
        }
    }

    private void ListenToBoltInitEvents(bool listen)
    {
        if (listen)
        {
            InitBolt.OnHostMigrationDone += ResumeGameAfterHostMigration;
            InitBolt.OnBoltHasShutDown += ResetStates;
            InitBolt.OnConnectionTimedOut += QuitToLobbyFromMenu;
        }
        else
        {
            InitBolt.OnHostMigrationDone -= ResumeGameAfterHostMigration;
            InitBolt.OnBoltHasShutDown -= ResetStates;
            InitBolt.OnConnectionTimedOut -= QuitToLobbyFromMenu;
        }
    }
    
    private void ListenToMenuEvents(bool listen)
    {
        if (listen)
        {
            MenuNavigation.OnToggleMenu += PauseGame;
        }
        else
        {
            MenuNavigation.OnToggleMenu -= PauseGame;
        }
    }

    #endregion Initialization

    #region Destroy/Unsubscribe

    /// <summary>
    /// The GameManager that initialized clears the singleton flag on destroy, so a later one can
    /// initialize; a destroyed duplicate leaves it set.
    /// </summary>
    private void OnDestroy()
    {
        // A null inputManager means this instance was a duplicate that never fully initialized. It
        // leaves the shared flag and subscriptions alone.
        if (inputManager == null)
        {
            return;
        }

        hasBeenCreated = false;
        inputManager.Release();
        DeInitialize();
    }

    #endregion

    #region Tank Events

    /// <summary>
    /// Runs once per tank added while at SERVER level, and for every existing tank when wiring
    /// starts. The tank's death event then feeds the win check.
    /// </summary>
    private void SubscribeToTankEvents(TankPropertiesContent tank)
    {
        numberOfPlayers ++;
        
        if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=red>Subscribe to tank events - </color>" + tank.Player);
            Debug.Log("<color=red>Current player count - </color>" + numberOfPlayers);
        }

        tank.Tank.OnTankDeath += OnTankDestroyed;

        if (BoltNetwork.IsServer)
        {
            spawningOrder.Add(tank.Player);
        }
    }

    private void UnsubscribeFromTankEvents()
    {
        foreach (TankPropertiesContent tank in tankList.Variable)
        {
            tank.Tank.OnTankDeath -= OnTankDestroyed;
        }
    }

    /// <summary>
    /// The reset check runs before the win check. A round with too few players goes back to the
    /// lobby as an unintentional quit instead of scoring an end of round.
    /// </summary>
    private void OnTankRemoved(TankPropertiesContent tank)
    {
        numberOfPlayers--;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=blue>GameManager.OnTankRemoved()</color>" + tank.Player);
        }
        
        scoreManager.ResetScore(tank.Player);

        if (CheckResetLevelManagerCondition(tank))
        {
            QuitToLobby(false);
        }
        else if (CheckWinCondition(tank))
        {
            ChangeGameLoopState(GameLoopState.ENDING_ROUND);
        }

        // Removing the player shifts every later player's index in GetSpawningOrder down by one.
        spawningOrder.Remove(tank.Player);
    }

    private void OnTankDestroyed(TankBehaviour tank)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("-----<color=blue>GameManager.OnTankDestroyed() - </color>" + tank.Player);
        }

        if (CheckWinCondition(tank.TankProperties))
        {
            ChangeGameLoopState(GameLoopState.ENDING_ROUND);
        }
    }

    #endregion Tank Events

    #region Change States

    /// <summary>
    /// Listeners fire only on a real change, so repeated calls with the same state stay silent.
    /// </summary>
    public void ChangeGameState(GameState newGameState)
    {
        if (newGameState != gameState)
        {
            gameState = newGameState;
            OnGameStateChanged?.Invoke(gameState);
        }
    }
    
    /// <summary>
    /// A public, lighter variant of the transition. It sets the state and notifies listeners but
    /// starts no coroutines: entering COUNTING_DOWN only recomputes timing, and ENDING_ROUND
    /// despawns tanks at once. It also leaves the debug label untouched.
    /// </summary>
    public void ForceGameLoopState(GameLoopState newState)
    {
        if (newState != gameLoopState)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("New game loop state: " + newState);
            }
            
            gameLoopState = newState;
            OnGameLoopStateChanged?.Invoke(gameLoopState);
            
            switch (gameLoopState)
            {
                case GameLoopState.WAITING_FOR_PLAYERS:
                    break;
                case GameLoopState.COUNTING_DOWN:
                    CalculateTimeBeforeCountdown();
                    break;
                case GameLoopState.PLAYING:
                    break;
                case GameLoopState.ENDING_ROUND:
                    DespawnAllPlayersImmediatly();
                    break;
                case GameLoopState.LOADING_NEXT:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Drives the loop. The state is stored before listeners run and before the coroutine starts. A
    /// started coroutine runs synchronously up to its first yield, so it can chain a further
    /// transition inside this call, as WaitForPlayers does in the lobby.
    /// </summary>
    private void ChangeGameLoopState(GameLoopState newState)
    {
        if (newState == gameLoopState)
        {
            return;
        }

        gameStateText.text = "Game loop state: " + newState.ToString();


        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=yellow>Change Game Loop State: </color>" + newState);
        }
        
        gameLoopState = newState;
        OnGameLoopStateChanged?.Invoke(gameLoopState);

        switch (gameLoopState)
        {
            case GameLoopState.WAITING_FOR_PLAYERS:
                StartCoroutine(WaitForPlayers());
                break;
            case GameLoopState.COUNTING_DOWN:
                CalculateTimeBeforeCountdown();
                StartCoroutine(StartCountdown(countdownDuration, timeBeforeTeleporting, timeBeforeCountdown));
                break;
            case GameLoopState.PLAYING:
                BeginPlaying();
                break;
            case GameLoopState.ENDING_ROUND:
                StartCoroutine(EndRound());
                break;
            case GameLoopState.LOADING_NEXT:
                StartCoroutine(LoadNextLevel());
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Each tank adds one respawn delay. Three tanks give 0.2 + 0.4 × 3 = 1.4 seconds.
    /// </summary>
    private void CalculateTimeBeforeCountdown()
    {
        // Time before countdown will start 
        numberOfPlayers = tankList.Variable.Count;
        timeBeforeCountdown = timeBeforeTeleporting + respawnDelay * numberOfPlayers;
    }

    #endregion Change States

    #region Level transitions

    /// <summary>
    /// Freezes tanks and spawns the tanks for the new level. In the lobby it goes straight to
    /// PLAYING, skipping the countdown.
    /// </summary>
    private IEnumerator WaitForPlayers()
    {
        playing = false;

        connectionManager.SpawnNewAndInitializeTanksOnLevelLoad();
        tankSpawner.BaseRespawnTanksOnNewLevel();
        
        if (gameState == GameState.LOBBY)
        {
            tankSpawner.RespawnTanksOnNewLevel();
            ChangeGameLoopState(GameLoopState.PLAYING);

            if (!Network_HostMigration.hostMigrationOngoing)
            {
                // The four zeros are the scores every slot returns to. During host migration the
                // existing scores are kept.
                List<int> scoreToResetTo = new List<int>(){0, 0, 0, 0};
                scoreManager.ScoreToResetTo = scoreToResetTo;
                scoreManager.ResetScores();
            }
        }

        // A multiplayer server left with at most one tank and no connections has no one to play
        // against, so it unfreezes and resets back through the level manager.
        if (BoltNetwork.IsRunning
            && BoltNetwork.IsServer
            && !BoltNetwork.IsSinglePlayer
            && (tankList.count <= 1)
            && Network_ConnectionManager.Connections.Count <= 0)
        {

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("there are not enough players to load next level -> ResetLevelManager");
            }

            playing = true;
            levelManager.ResetLevelManager();
        }

        yield return null;
    }

    bool resumeGameFromHostMigration = false;
    public static Action OnGameResuming;

    /// <summary>
    /// Outside a lobby the migrated game finishes the current round. The flag makes LoadNextLevel
    /// raise OnGameResuming and load without the usual true argument. In a lobby, listeners are
    /// told at once.
    /// </summary>
    public void ResumeGameAfterHostMigration(Theme theme)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("GameManager -> Resume game after host migration");
        }

        bool isInLobby = theme == Theme.MAINLOBBY || theme == Theme.WINLOBBY;
        if (!isInLobby)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("GameManager -> Not in Lobby");
            }

            resumeGameFromHostMigration = true;
            OnAllPlayersReady();
            return;
        }
        else if(isInLobby)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("GameManager -> In Lobby");
            }

            OnGameResuming?.Invoke();
        }
    }
    
    /// <summary>
    /// The parameters shadow the static fields with the same names. The UI is given the full span
    /// up front: with three players that is 0.2 + 1.4 + 1.5 = 3.1 seconds, which matches the three
    /// waits below.
    /// </summary>
    public IEnumerator StartCountdown(float countdownDuration, float timeBeforeTeleporting, float timeBeforeCountdown)
    {
        // Time before countdown begins
        countDownUI.TriggerCountdownAction(numberOfPlayers,
            timeBeforeTeleporting + timeBeforeCountdown + countdownDuration, 0f);
        yield return new WaitForSeconds(timeBeforeTeleporting);

        // Hard spawn tanks on a settle time
        tankSpawner.RespawnTanksOnNewLevel();

        yield return new WaitForSeconds(timeBeforeCountdown);

        // Actual countdown
        countDownUI.StartCountDown(countdownDuration);
        yield return new WaitForSeconds(countdownDuration);
        
        // Allow tank movement
        playing = true;
    }
    
    private void OnCountdownEnd()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("OnCountdownEnd");
        }

        ChangeGameLoopState(GameLoopState.PLAYING);
    }

    /// <summary>
    /// Only the server ends the round. Every level still despawns its tank list one by one.
    /// </summary>
    public void OnAllPlayersReady()
    {
        if (initLevel == InitializationLevel.SERVER)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("<color=yellow>OnAllPlayersReady</color>");
            }
            
            ChangeGameLoopState(GameLoopState.ENDING_ROUND);
        }
        StartCoroutine(DespawnAllPlayers());
    }

    /// <summary>
    /// Despawns are staggered. With four tanks they happen at 0.4, 0.6, 0.8 and 1.0 seconds after
    /// the start.
    /// </summary>
    private IEnumerator DespawnAllPlayers()
    {
        yield return new WaitForSeconds(0.4f);

        foreach (TankPropertiesContent tank in tankList.Variable)
        {
            tank.Tank.Despawn();
            yield return new WaitForSeconds(0.2f);
        }
    }

    private void BeginPlaying()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=green>Begin playing</color>");
        }

        countDownUI.HideText();
        playing = true;
    }

    /// <summary>
    /// The 1.5-second pause keeps the round end on screen before anything changes.
    /// </summary>
    private IEnumerator LoadNextLevel()
    {
        yield return new WaitForSeconds(1.5f);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=blue>GameManager.LoadNextLevel()</color>");
        }

        if (resumeGameFromHostMigration && BoltNetwork.IsRunning)
        {
            OnGameResuming?.Invoke();
        }

        // Unlike WaitForPlayers, this check does not require being the server. With at most one
        // tank and no connections the session resets, saves the final score and stops before
        // loading a level.
        if (BoltNetwork.IsRunning
            && !BoltNetwork.IsSinglePlayer
            && (tankList.count <= 1 && Network_ConnectionManager.Connections.Count <= 0))
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("there are not enough players to load next level -> ResetLevelManager");
            }

            levelManager.ResetLevelManager();
            scoreManager.SaveFinalScore();
            yield break;
        }

        CheckForNewPlayer();

        if (resumeGameFromHostMigration)
        {
            resumeGameFromHostMigration = false;
            // Passes false only for the first level loaded after a host-migration resume, and
            // clears the flag so later loads pass true again.
            levelManager.LoadNextLevel(scoreManager.MaxScoreReached, false);
        }
        else
        {
            levelManager.LoadNextLevel(scoreManager.MaxScoreReached, true);
        }
    }

    /// <summary>
    /// Looks the connection manager up in the scene if the reference is empty, then removes NPC
    /// tanks before the next level loads.
    /// </summary>
    private void CheckForNewPlayer()
    {
        if(connectionManager == null)
        {
            connectionManager = FindObjectOfType<Network_ConnectionManager>();
        }

        connectionManager.RemoveNPCTanks();
    }

    /// <summary>
    /// Only a server outside the lobby waits a second, despawns everyone and awards points,
    /// skipping the points during host migration. Every path ends by moving to LOADING_NEXT.
    /// </summary>
    private IEnumerator EndRound()
    {
        // Despawn the other tanks
        if (gameState != GameState.LOBBY)
        {
            if (initLevel == InitializationLevel.SERVER)
            {
                yield return new WaitForSeconds(1);

                DespawnAllPlayersImmediatly();                

                if (!Network_HostMigration.hostMigrationOngoing)
                {
                    scoreManager.GivePoints();
                }
            }
        }

        ChangeGameLoopState(GameLoopState.LOADING_NEXT);
    }

    private void DespawnAllPlayersImmediatly()
    {
        foreach (TankPropertiesContent tank in tankList.Variable)
        {
            tank.Tank.Despawn();
        }
    }

    /// <summary>
    /// Returns true when the round should end. Tank deaths in the lobby, or before PLAYING such as
    /// during the countdown, never end a round.
    /// </summary>
    private bool CheckWinCondition(TankPropertiesContent tank = null)
    {
        if (gameState == GameState.LOBBY || gameLoopState != GameLoopState.PLAYING)
        {
            return false;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=green>Should next scene be loaded?</color>");
        }

        // Counts every tank in the list, alive or not.
        int numberOfAliveTanks = tankList.Variable.Count;

        // A lone tank with no one waiting to join cannot win. If a player is waiting, the check
        // continues, and a single tank then ends the round so they can join.
        if (numberOfAliveTanks <= 1 
            && Network_ConnectionManager.PlayersWaitingToJoin.Count == 0)
        {
            return false;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=green>Game state: </color> " + gameState);
        }

        List<TankPropertiesContent> aliveTanks = new List<TankPropertiesContent>();
        // The tank that triggered the check is left out of the count, since it may not yet be
        // flagged dead. With three tanks, the first death leaves 2 and play continues; the second
        // leaves 1 and the round ends.
        int tanksAlive = tankList.NumberOfTanksAliveExclude(tank, out aliveTanks);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=green>Tanks alive:</color> " + tanksAlive + "/" + numberOfAliveTanks);
        }

        if (tanksAlive <= 1)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("<color=green>Loading next scene!</color>");
            }

            return true;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=green>Don't load next scene...</color>");
        }

        return false;
    }

    /// <summary>
    /// True outside the lobby when at most one tank remains and no player is waiting to join.
    /// </summary>
    private bool CheckResetLevelManagerCondition(TankPropertiesContent tank = null)
    {
        if(gameState == GameState.LOBBY)
        {
            return false;
        }

        List<TankPropertiesContent> aliveTanks = new List<TankPropertiesContent>();

        if (tankList.count <= 1
            && Network_ConnectionManager.PlayersWaitingToJoin.Count == 0)
        {
            return true;
        }

        return false;
    }

    private bool LevelManagerResetCheck()
    {
        // True only for a multiplayer server that has no connections.
        return !BoltNetwork.IsSinglePlayer && BoltNetwork.IsServer && Network_ConnectionManager.Connections.Count < 1;

    }

    private void LevelFinishedLoading()
    {
        ChangeGameLoopState(GameLoopState.WAITING_FOR_PLAYERS);
    }

    private void OnThemeChanged(Theme theme)
    {
        activeThemeText.text = theme.ToString();
    }

    /// <summary>
    /// Coroutines are stopped first, so a pending countdown, round end or level load cannot change
    /// the state after the reset. StopAllCoroutines affects only this component's coroutines.
    /// </summary>
    private void OnResetLevelManager()
    {
        StopAllCoroutines();
        DespawnAllPlayersImmediatly();
        countDownUI.ForceStopCountdown();
        ChangeGameLoopState(GameLoopState.PLAYING);
    }

    /// <summary>
    /// Outside the lobby, a finished load starts the countdown. The lobby skips it and plays
    /// immediately with scores zeroed, unless a host migration is ongoing.
    /// </summary>
    private void LevelLoadSequenceDone()
    {
        if (gameState != GameState.LOBBY)
        {
            ChangeGameLoopState(GameLoopState.COUNTING_DOWN);
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("<color=red>LevelLoadSequenceDone - LOBBY</color>");
            }

            ChangeGameLoopState(GameLoopState.PLAYING);

            // Allow tank movement
            if (!playing)
            {
                playing = true;
            }

            if (!Network_HostMigration.hostMigrationOngoing)
            {
                List<int> scoreToResetTo = new List<int>() { 0, 0, 0, 0 };
                scoreManager.ScoreToResetTo = scoreToResetTo;
                scoreManager.ResetScores();
            }
        }
    }

    #endregion Level transitions

    #region Level manager callbacks
    
    private void OnSceneLoaded(Theme theme)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("OnSceneLoaded - " + theme);
        }

        // Both lobby themes count as LOBBY, and every other theme counts as PLAYING. Pooled
        // objects are cleared for the new scene.
        if (theme == Theme.WINLOBBY || theme == Theme.MAINLOBBY)
        {
            ChangeGameState(GameState.LOBBY);
        }
        else
        {
            ChangeGameState(GameState.PLAYING);
        }

        ObjectPoolManager.ResetPooledObjects();
        targetGamespeed = 1;
    }

    private void OnLoadNewScene(Theme theme)
    {
        ChangeGameState(GameState.LEVELTRANSITION);
        targetGamespeed = 0;
    }

    #endregion Level manager callbacks

    #region Bolt callbacks

    private void ResetStates()
    {
    }
    #endregion

    #region Network Callbacks
    public void QuitToLobbyFromMenu()
    {
        QuitToLobby(true);
    }

    /// <summary>
    /// Disconnects players before resetting the level manager. The flag tells the connection
    /// manager whether the quit was chosen by the player or forced by too few players.
    /// </summary>
    public void QuitToLobby(bool intentionalQuit)
    {
        connectionManager.DisconnectPlayers(intentionalQuit);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=red>ResetLevelManager from GameManager.QuitToLobby</color>");
        }
        
        levelManager.ResetLevelManager();
        connectionManager.OnQuitToLobby();
    }

    #endregion Network Callbacks

    #region Pausing

    /// <summary>
    /// Pausing is handled only in a running single-player session; in any other session, toggling
    /// the menu leaves time untouched. Bolt's time-scale override is turned off before time is
    /// frozen, and turned back on only after the time scale is 1 again.
    /// </summary>
    private void PauseGame(bool pause)
    {
        if (pause && InitBolt.Running && BoltNetwork.IsSinglePlayer)
        {
            BoltRuntimeSettings.instance.overrideTimeScale = false;
            Time.timeScale = 0;
        }
        else if (InitBolt.Running && BoltNetwork.IsSinglePlayer)
        {
            Time.timeScale = 1;
            BoltRuntimeSettings.instance.overrideTimeScale = true;
        }
    }

    #endregion Pausing

    private ControlSchemeDetecter controlScemeDetecter = new ControlSchemeDetecter();

    /// <summary>
    /// Uninitialized instances, including destroyed duplicates, skip input polling.
    /// </summary>
    private void Update()
    {
        if (!initialized)
        {
            return;
        }

        inputManager.FetchInput();
    }

    /// <summary>
    /// Returns -1 for a player that is not in the spawn order.
    /// </summary>
    public static int GetSpawningOrder(Players player)
    {
        return spawningOrder.IndexOf(player);
    }

    /// <summary>
    /// Respawns are quicker in the lobby, 0.55 seconds, than in a match, 2 seconds.
    /// </summary>
    public static float GetRespawnTime()
    {
        if (gameState == GameState.LOBBY)
        {
            return lobbyRespawnTime;
        }
        else
        {
            return inGameRespawnTime;
        }

    }
    
    public static float GetRespawnDelay()
    {
        return respawnDelay;
    }

    public static float GetTimeBeforeCountdown()
    {
        return timeBeforeCountdown;
    }
}
