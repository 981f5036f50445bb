/*
 * Shows an mm:ss count-up while a match search runs and fades its canvas group in and out on
 * InitBolt state events. Searching starts the timer from zero. Entering a match, starting either
 * kind of server, or a failed connection stops it. All other states leave it as it is. Update adds
 * frame time, splits the total into whole minutes and seconds, and rewrites the text only when
 * either value changes.
 */
using TMPro;
using UnityEngine;

public class Network_SearchTimer : MonoBehaviour
{
    [SerializeField] TMP_Text timerText;
    [SerializeField] CanvasGroupAlphaAnimator canvasGroup;

    bool active;
    float timer;
    int minutes;
    int seconds;
    int lastMinutes;
    int lastSeconds;
    
    void Start()
    {
        InitBolt.OnInitBoltStateChanged += OnInitBoltStateChanged;
        // Passing true makes this first hide call canvasGroup.Force instead of Toggle.
        StopTimer(true);
    }

    private void OnDestroy()
    {
        InitBolt.OnInitBoltStateChanged -= OnInitBoltStateChanged;
    }

    private void OnInitBoltStateChanged(InitBolt.InitBoltState obj)
    {
        switch (obj)
        {
            case InitBolt.InitBoltState.OnStartingOnlineServer:
            case InitBolt.InitBoltState.OnStartingSinglePlayerServer:
            case InitBolt.InitBoltState.OnConnectionFailed:
                StopTimer(false);
                break;
            case InitBolt.InitBoltState.OnSearchingForMatch:
                StartTimer();
                break;
            case InitBolt.InitBoltState.OnEnterMatch:
                StopTimer();
                break;
            case InitBolt.InitBoltState.OnEnterQuickJoin:
            case InitBolt.InitBoltState.OnQuickJoinTakingLong:
            case InitBolt.InitBoltState.OnQuickJoinTakingEvenLonger:
            case InitBolt.InitBoltState.OnHostLeftTheGame:
            case InitBolt.InitBoltState.OnMigratingToBackupHost:
            case InitBolt.InitBoltState.OnResumeAfterMigrating:
            case InitBolt.InitBoltState.OnExpandingSearch:
                break;
            default:
                break;
        }
    }

    private void StartTimer(bool forced = false)
    {
        active = true;
        // The timer resets before it is shown, so the text reads 00:00 rather than the previous
        // search's time.
        ResetSearchTimer();
        if (forced)
        {
            canvasGroup.Force(true);
        }
        else
        {
            canvasGroup.Toggle(true);
        }
    }

    private void StopTimer(bool forced = false)
    {
        if (forced)
        {
            canvasGroup.Force(false);
        }
        else
        {
            canvasGroup.Toggle(false);
        }
        active = false;
    }

    void ResetSearchTimer()
    {
        timer = minutes = seconds = lastMinutes = lastSeconds = 0;
        SetText();
    }

    void Update()
    {
        if (active)
        {
            timer += Time.deltaTime;
            BreakdownSeconds();
            if (TimeHasChanged())
            {
                SetText();
            }
            StoreTimeInfo();
        }
    }

    private void BreakdownSeconds()
    {
        // Example: a timer of 125.7 floors to 125, which gives 2 minutes and 5 seconds, shown as
        // 02:05. Minutes are not capped; past 99, the 00 format simply prints more digits.
        int currentSeconds = Mathf.FloorToInt(timer);
        minutes = currentSeconds / 60; //Divide two integers gives you the floor (in this case floor = min since we only use positive values)
        seconds = currentSeconds - minutes * 60; //We ignore fractions so this works
    }

    private bool TimeHasChanged()
    {
        // Comparing whole values means the text is rebuilt about once per second instead of every
        // frame.
        return minutes != lastMinutes || seconds != lastSeconds;
    }

    private void StoreTimeInfo()
    {
        lastMinutes = minutes;
        lastSeconds = seconds;
    }

    private void SetText()
    {
        var stringBuilder = new System.Text.StringBuilder();
        stringBuilder.AppendFormat("{0:00}:{1:00}", minutes, seconds);
        timerText.SetText(stringBuilder);
    }
}
