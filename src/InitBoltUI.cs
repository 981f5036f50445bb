/*
 * Turns connection-state changes from InitBolt into an on-screen status line with a loading gear
 * and two choice popups. Each state picks a localization key and whether the text and gear appear
 * at once or after a half-second delay. SetTextInfo applies that choice and cancels any pending
 * delayed change, so the newest state wins. A newly created session clears the status line. The
 * popups are set on every state, so any state other than the ones that open them closes them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tanknarok.Localization;

public class InitBoltUI : MonoBehaviour
{
    /// <summary>
    /// The localized text receives each key as its enum member name, because SetTextInfo calls
    /// ToString on it.
    /// </summary>
    LocalizationKey startOnlineServer       = LocalizationKey.initbolt_ui_creatingserver;
    LocalizationKey searchForMatch          = LocalizationKey.initbolt_ui_searchinggame;
    LocalizationKey attemptFindMatchViaID   = LocalizationKey.initbolt_ui_findinggameid;
    LocalizationKey enterID                 = LocalizationKey.initbolt_ui_enterid;
    LocalizationKey startLocalServer        = LocalizationKey.initbolt_ui_gohome;
    LocalizationKey preparingForQuickJoin   = LocalizationKey.initbolt_ui_preparequickjoin;
    LocalizationKey foundMatch              = LocalizationKey.initbolt_ui_connectingtogame;
    LocalizationKey hostLeft                = LocalizationKey.initbolt_ui_hostleftthegame;
    LocalizationKey hostmigration           = LocalizationKey.initbolt_ui_hostmigration;
    LocalizationKey resumeGame              = LocalizationKey.initbolt_ui_resumeafterhostmigration;
    LocalizationKey connectionFailed        = LocalizationKey.initbolt_ui_connectionfailed;
    LocalizationKey expandingSearch         = LocalizationKey.initbolt_ui_expandingsearch;
    LocalizationKey waitingToJoinGame       = LocalizationKey.initbolt_ui_waitingtojoingame;
    LocalizationKey timedOut                = LocalizationKey.initbolt_ui_timedout;

    [SerializeField] private LocalizedText textInfo = null;
    private CanvasGroupAlphaAnimator textInfoCanvasGroup = null;

    /// <summary>
    /// Left at its default value on purpose. SetTextInfo turns this key into an empty
    /// string rather than its name.
    /// </summary>
    private LocalizationKey empty;

    [SerializeField] private Animator startServerChoicePopup = null;
    [SerializeField] private Animator retryIDChoicePopup = null;

    [SerializeField] private CanvasGroupAlphaAnimator loadingGear = null;

    private void Start()
    {
        InitBolt.OnInitBoltStateChanged += OnInitBoltStateChanged;
        Network_ConnectionManager.OnSessionCreated += OnSessionCreated;

        // SetTextInfo and UICoroutine both use this cached component, so it is fetched before the
        // first SetTextInfo call below.
        textInfoCanvasGroup = textInfo.GetComponent<CanvasGroupAlphaAnimator>();
        // Hides the text and gear instantly. No new text is assigned, so whatever the
        // LocalizedText already holds stays in place, unseen.
        SetTextInfo(empty, true, false);
        textInfoCanvasGroup.Force(false);
        loadingGear.Force(false);
        startServerChoicePopup.SetBool("Active", false);
        retryIDChoicePopup.SetBool("Active", false);
    }

    private void OnDestroy()
    {
        InitBolt.OnInitBoltStateChanged -= OnInitBoltStateChanged;
        Network_ConnectionManager.OnSessionCreated -= OnSessionCreated;
    }

    private void OnSessionCreated()
    {
        SetTextInfo(empty, true, false);
    }

    private void OnInitBoltStateChanged(InitBolt.InitBoltState initState)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("<color=magenta>InitState: </color>" + initState);
        }
        // Start and enter states pass instant=false, so their text and gear appear only after
        // UICoroutine's 0.5 s wait. Failure, search, migration and timeout states show at once.
        // States not listed here, such as OnQuickJoinTakingLong, leave the status line as it was.
        switch (initState)
        {
            case InitBolt.InitBoltState.OnStartingOnlineServer:
                SetTextInfo(startOnlineServer, false, true, true);
                break;
            case InitBolt.InitBoltState.OnStartingSinglePlayerServer:
                SetTextInfo(startLocalServer, false, true, true);
                break;
            case InitBolt.InitBoltState.OnRunningSinglePlayerServer:
                SetTextInfo(empty, true, false);
                break;
            case InitBolt.InitBoltState.OnEnterIDJoin:
                SetTextInfo(attemptFindMatchViaID, false, true, true);
                break;
            case InitBolt.InitBoltState.OnAttemptingIDJoin:
                SetTextInfo(attemptFindMatchViaID, false, true, true);
                break;
            case InitBolt.InitBoltState.OnClientConnectedAndReady:
                SetTextInfo(empty, true, false);
                break;
            case InitBolt.InitBoltState.OnConnectionFailed:
                SetTextInfo(connectionFailed, true, true, true);
                break;
            // The line is cleared because this same state opens retryIDChoicePopup below.
            case InitBolt.InitBoltState.OnConnectionViaIDFailed:
                SetTextInfo(empty, true, false);
                break;
            case InitBolt.InitBoltState.OnEnterQuickJoin:
                SetTextInfo(preparingForQuickJoin, false, true, true);
                break;
            case InitBolt.InitBoltState.OnSearchingForMatch:
                SetTextInfo(searchForMatch, true, true, true);
                break;
            case InitBolt.InitBoltState.OnEnterMatch:
                SetTextInfo(foundMatch, true, true, true);
                break;
            case InitBolt.InitBoltState.OnHostLeftTheGame:
                SetTextInfo(hostLeft, true, true, true);
                break;
            case InitBolt.InitBoltState.OnMigratingToBackupHost:
                SetTextInfo(hostmigration, true, true,true);
                break;
            case InitBolt.InitBoltState.OnResumeAfterMigrating:
                SetTextInfo(resumeGame, true, true, true);
                break;
            case InitBolt.InitBoltState.OnExpandingSearch:
                SetTextInfo(expandingSearch, true, true, true);
                break;
            case InitBolt.InitBoltState.OnWaitingToJoinGame:
                SetTextInfo(waitingToJoinGame, true, true, true);
                break;
            case InitBolt.InitBoltState.OnTimedOut:
                SetTextInfo(timedOut, true, true, true);
                break;
        }
        // The start-server choice stays open only during the two quick-join-taking-long states.
        // Any other state closes it, including states the switch ignores.
        startServerChoicePopup.SetBool("Active", initState == InitBolt.InitBoltState.OnQuickJoinTakingLong || initState == InitBolt.InitBoltState.OnQuickJoinTakingEvenLonger);
        // In the same way, the retry popup is open only while the state is
        // OnConnectionViaIDFailed.
        retryIDChoicePopup.SetBool("Active", initState == InitBolt.InitBoltState.OnConnectionViaIDFailed);
    }

    /// <summary>
    /// The empty key maps to "" and every other key maps to its enum name. The text is replaced
    /// only when textActive is true, so hiding keeps the previous string. StopAllCoroutines cancels
    /// a UICoroutine that is still waiting. For example, OnStartingOnlineServer followed within 0.5
    /// s by OnClientConnectedAndReady hides instantly, and without the stop the older coroutine
    /// would show the text again.
    /// </summary>
    private void SetTextInfo(LocalizationKey key, bool instant, bool textActive, bool gearsActive = false)
    {
        string localization = key == empty ? "" : key.ToString();
        if(textActive)
            textInfo.SetLocalizationKey(localization);

        StopAllCoroutines();
        if(instant)
        {
            textInfoCanvasGroup.Toggle(textActive, false);
            loadingGear.Toggle(gearsActive, false);
        }
        else
            StartCoroutine(UICoroutine(textActive, gearsActive));
    }

    private void QuickJoinTakingEvenLonger()
    {

    }

    /// <summary>
    /// Makes the same two toggles as the instant branch of SetTextInfo, but after 0.5 s of
    /// WaitForSeconds, which counts scaled game time.
    /// </summary>
    private IEnumerator UICoroutine(bool textActive, bool gearsActive = false)
    {
        yield return new WaitForSeconds(0.5f);
        textInfoCanvasGroup.Toggle(textActive, false);
        loadingGear.Toggle(gearsActive, false);
    }
}
