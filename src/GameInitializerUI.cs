/*
 * Maps GameInitializer state changes onto the splash, loading and info panels and the startup
 * audio. Awake starts an audio snapshot and subscribes to state changes. Later states show the
 * splash, show the loading screen and message, switch to a press-any-key prompt with shaking
 * enabled, then fade the panels and stop the snapshot with a fade-out. At STARTED it destroys the
 * loading info panel and unsubscribes.
 */
using FMODUnity;
using FMOD.Studio;
using Tanknarok;
using Tanknarok.Localization;
using UnityEngine;

public class GameInitializerUI : MonoBehaviour
{
    [SerializeField] private CanvasGroupAlphaAnimator loadingInfoPanel;
    [SerializeField] private CanvasGroupAlphaAnimator infoTextPanel;
    [SerializeField] private CanvasGroupAlphaAnimator splashScreen;

    [SerializeField] private GameObject loadingScreen;

    [SerializeField] private LocalizedText infoText;
    [SerializeField] private CanvasGroupAlphaAnimator cog;
    
    [SerializeField, EventRef] private string logoShowSnd;
    [SerializeField, EventRef] private string transitionToLobbySnd;

    [SerializeField, EventRef] private string startScreenSnapshotEvent;
    
    private EventInstance startScreenSnapshot;

    private void Awake()
    {
        // This snapshot instance stays active from Awake until STARTING_GAME stops it.
        startScreenSnapshot = RuntimeManager.CreateInstance(startScreenSnapshotEvent);
        startScreenSnapshot.start();
        
        GameInitializer.OnInitStateChanged += OnGameInitializerStateChanged;
    }

    void OnGameInitializerStateChanged(GameInitializer.InitState initState)
    {
        switch (initState)
        {
            case GameInitializer.InitState.WAITING_FOR_SPLASH:
                splashScreen.Toggle(true);
                break;
            case GameInitializer.InitState.END_SPLASH:
                splashScreen.Toggle(false);
                break;
            case GameInitializer.InitState.INITIALIZING:
                RuntimeManager.PlayOneShot(logoShowSnd);
                loadingScreen.SetActive(true);
                cog.Toggle(true, true);
                infoTextPanel.Toggle(true, true);
                infoText.SetLocalizationKey(LocalizationKey.misc_loading);
                break;
            case GameInitializer.InitState.WAITING_TO_START:
                infoText.SetLocalizationKey(LocalizationKey.misc_pressanykey);
                    // The shake component is enabled only once the prompt is waiting for input.
                    infoText.GetComponent<MotorShake>().enabled = true;
                cog.Toggle(false);
                break;
            case GameInitializer.InitState.STARTING_GAME:
                loadingInfoPanel.Toggle(false);
                infoTextPanel.Toggle(false);
                startScreenSnapshot.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                RuntimeManager.PlayOneShot(transitionToLobbySnd);
                break;
            case GameInitializer.InitState.STARTED:
                Destroy(loadingInfoPanel.gameObject);
                // After unsubscribing here, later state changes no longer reach this component.
                GameInitializer.OnInitStateChanged -= OnGameInitializerStateChanged;
                break;
            case GameInitializer.InitState.NOT_INITIALIZED:
            default:
                break;
        }
    }

}
