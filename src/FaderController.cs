/*
 * Controls a screen fader through an Animator's Active bool in response to networking events. It
 * fades in while a client, online server or single-player session is starting. It fades out when
 * single-player is running, when a session is created, or when a client's initializer has started.
 * Host migration forces the fader on and locks it, so ordinary toggles are ignored until the game
 * resumes, which unlocks it and forces it off. Static event handlers are added in Start and
 * removed in OnDestroy.
 */
using Bolt;
using FMODUnity;
using UdpKit;
using UnityEngine;

public class FaderController : GlobalEventListener
{
    [SerializeField] private Animator fader;

    private bool locked = false;

    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    private void Start()
    {
        GameManager.OnGameResuming += OnGameResuming;
        Network_HostMigration.OnHostMigrationStart += OnHostMigrationStart;
        InitBolt.OnInitBoltStateChanged += InitBoltStateChanged;
        InitBolt.OnBoltStateChanged += BoltStateChanged;
        InitBolt.OnInitializerStateChanged += InitializerStateChanged;
    }

    void BoltStateChanged(InitBolt.BoltState boltState)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("Bolt State: " + boltState);
        }
        
        if (boltState == InitBolt.BoltState.StartingClient ||
            boltState == InitBolt.BoltState.StartingOnlineServer ||
            boltState == InitBolt.BoltState.StartingSinglePlayer)
        {
            ToggleFader(true);
        } else if (boltState == InitBolt.BoltState.RunningSinglePlayer)
        {
            ToggleFader(false);
        }
    }

    public override void SessionCreated(UdpSession session)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("Session Created");
        }
        ToggleFader(false);
    }

    private void OnDestroy()
    {
        GameManager.OnGameResuming -= OnGameResuming;
        Network_HostMigration.OnHostMigrationStart -= OnHostMigrationStart;
        InitBolt.OnInitBoltStateChanged -= InitBoltStateChanged;
        InitBolt.OnBoltStateChanged -= BoltStateChanged;
        InitBolt.OnInitializerStateChanged -= InitializerStateChanged;
    }

    void InitializerStateChanged(InitBolt.InitializerState state)
    {
        if (state == InitBolt.InitializerState.Started)
        {
            if (InitBolt.Running)
            {
                if (BoltNetwork.IsClient)
                {
                    ToggleFader(false);
                }
            }
        }
    }

    void OnHostMigrationStart()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HOSTMIGRATION))
        {
            Debug.Log("Host Migration starting -> activating fader");
        }
        
        // Forced so it applies even if the lock is already set; locking afterwards blocks
        // ToggleFader until resume.
        ForceToggleFader(true);
        locked = true;
    }

    void OnGameResuming()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HOSTMIGRATION))
        {
            Debug.Log("Game Resuming -> deactivating fader");
        }

        // Unlocks before forcing the fader off, so later ordinary toggles work again.
        locked = false;
        ForceToggleFader(false);
    }

    void InitBoltStateChanged(InitBolt.InitBoltState state)
    {
        if (state == InitBolt.InitBoltState.OnRunningSinglePlayerServer)
        {
            // Reaching a running single-player server is treated like a resume, which clears any
            // migration lock.
            OnGameResuming();
        }
    }

    public void ToggleFader(bool on = true)
    {
        // While locked, every ordinary toggle is dropped rather than queued.
        if (locked) { return; }
        fader.SetBool("Active", on);
    }

    void ForceToggleFader(bool on)
    {
        fader.SetBool("Active", on);
    }
}
