/*
 * Loads the "Lobby Intro" scene in the background with activation held back, and releases it when
 * the info panel sequence raises OnSequenceDone. Each handler sets its own flag and calls
 * Continue, which only checks the flag set by the sequence handler. Start subscribes both handlers
 * and OnDestroy removes them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AsyncSceneLoader : MonoBehaviour
{
    [SerializeField]
    private InfoPanelStepByStep infoSeqeuence;

    private AsyncOperation asyncOperation;
    private bool asyncLoadDone;
    private bool initSequenceDone;

    private void Start()
    {
        GameInitializer.OnInitStateChanged += InitSequenceDone;
        infoSeqeuence.OnSequenceDone += AllowSceneActivation;

        asyncOperation = SceneManager.LoadSceneAsync("Lobby Intro");
        // With this false, the load stops short of finishing and the scene is not activated until
        // Continue sets it true.
        asyncOperation.allowSceneActivation = false;
    }

    private void OnDestroy()
    {
        GameInitializer.OnInitStateChanged -= InitSequenceDone;
        infoSeqeuence.OnSequenceDone -= AllowSceneActivation;
    }

    private void InitSequenceDone(GameInitializer.InitState initState)
    {
        if (initState == GameInitializer.InitState.STARTED)
        {
            initSequenceDone = true;
            Continue();
        }
    }

    private void AllowSceneActivation()
    {
        if (!asyncOperation.isDone)
        {
            asyncLoadDone = true;
            Continue();
        }
    }

    private void Continue()
    {
        if (asyncLoadDone)
        {
            asyncOperation.allowSceneActivation = true;
        }
    }
 }
