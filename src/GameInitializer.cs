/*
 * Runs the game's one-time startup as a coroutine. It finds the scene managers, warms shaders,
 * optionally waits through a timed splash, then initializes the damage, explosion, pool, weapon,
 * game, spawner and level systems in a fixed order. Each phase change is stored and broadcast
 * through the static OnInitStateChanged event. Once WAITING_TO_START is reached, Update waits for
 * any controller button and runs StartGame, which moves to STARTING_GAME and, after an optional
 * delay, to STARTED. A static flag lets only the first instance run this, and later ones destroy
 * their own object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Rewired;

using UnityEngine;
using UnityEngine.SceneManagement;

public class GameInitializer : MonoBehaviour
{
    [SerializeField]
    private MusicManager musicManager;

    [SerializeField]
    private ObjectPoolManager objectPoolManager;

    [SerializeField]
    private WeaponInstallationService weaponInstallationService;

    [SerializeField]
    private DamageManager damageManager;

    [SerializeField]
    private ExplosionManager explosionManager;

    private GameManager gameManager;
    private TankSpawner tankSpawner;
    private InitBolt initBolt;
    private LevelManager levelManager;


    [SerializeField]
    private bool useSplash = true;
    public bool loadInstantly = false;

    public enum InitState
    {
        NOT_INITIALIZED,
        WAITING_FOR_SPLASH,
        END_SPLASH,
        INITIALIZING,
        WAITING_TO_START,
        STARTING_GAME,
        STARTED
    }

    private InitState initState = InitState.NOT_INITIALIZED;

    /// <summary>
    /// This flag is shared across all instances and is never reset here. Once one initializer has
    /// started, every later one that wakes destroys its object instead.
    /// </summary>
    private static bool instanced = false;

    /// <summary>
    /// Set only on the instance that ran startup, so a duplicate destroyed in Awake does not clear
    /// the tank list that the running game uses.
    /// </summary>
    private bool ownsStartup = false;

    [SerializeField]
    private TankPropertiesList tankList;

    private Player rewiredPlayer;
    public UnityEngine.ShaderVariantCollection collection;

    public static System.Action<InitState> OnInitStateChanged;

    private void Awake()
    {
        if (!instanced)
        {
            tankList.Clean();

            instanced = true;
            ownsStartup = true;
            StartCoroutine(Initialize());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (ownsStartup)
            tankList.Clean();
    }

    System.Collections.IEnumerator Initialize()
    {
        FindReferences();
        initBolt.Initialize();
        collection.WarmUp();
        

        musicManager.Init();
        yield return null;

        // With the splash on, about 4 seconds pass here: 0.5 before WAITING_FOR_SPLASH, 2 before
        // END_SPLASH and 1.5 more before INITIALIZING.
        if (useSplash && !loadInstantly)
        {
            yield return new WaitForSeconds(0.5f);
            ChangeInitState(InitState.WAITING_FOR_SPLASH);
            yield return new WaitForSeconds(2f);

            ChangeInitState(InitState.END_SPLASH);
            yield return new WaitForSeconds(1.5f);
        }

        ChangeInitState(InitState.INITIALIZING);
        rewiredPlayer = ReInput.players.GetPlayer(0);

        damageManager.Initialize();
        explosionManager.Initialize();

        musicManager.PlayFirstTrack();

        if (!loadInstantly)
            yield return null;

        objectPoolManager.Initialize(loadInstantly);

        // With loadInstantly set, the pool is not polled and the next steps run in the same frame.
        while (!loadInstantly && !objectPoolManager.IsInitialized)
        {
            yield return null;
        }

        weaponInstallationService.Initialize();

        if (!loadInstantly)
            yield return null;

        gameManager.Initialize();
        tankSpawner.Initialize();
        levelManager.Initialize();

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("<color=yellow>Done Initializing Game</color>");
        }

        ChangeInitState(InitState.WAITING_TO_START);
    }

    IEnumerator StartGame()
    {
        ChangeInitState(InitState.STARTING_GAME);
        
        initBolt.StartGame();
        musicManager.StartGame();

        if (!loadInstantly)
        {
            yield return new WaitForSeconds(2f);
        }
        
        DestroyManager();
        ChangeInitState(InitState.STARTED);
    }

    private void ChangeInitState(InitState newInitState)
    {
        initState = newInitState;
        OnInitStateChanged?.Invoke(initState);
    }

    private void DestroyManager()
    {

    }

    private void FindReferences()
    {
        gameManager = FindObjectOfType<GameManager>();
        tankSpawner = FindObjectOfType<TankSpawner>();
        initBolt = FindObjectOfType<InitBolt>();
        levelManager = FindObjectOfType<LevelManager>();
    }

    private void Update()
    {
        if (initState == InitState.WAITING_TO_START)
        {
            // StartGame sets STARTING_GAME before its first yield, so presses on later frames do
            // not start a second coroutine.
            if (ReInput.controllers.GetAnyButtonDown())
                StartCoroutine(StartGame());
        }
    }
}
