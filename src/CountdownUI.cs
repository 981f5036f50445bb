/*
 * Runs a three-step on-screen countdown as a coroutine. StartCountDown starts Countdown, which
 * sets GameManager.Playing to false, waits out any remaining delay, then counts the number down,
 * scaling the text along a curve and playing a sound at each tick. startOffset lets a countdown
 * join part-way through by skipping ticks that have already passed. When the timer reaches
 * spawnTime, the text is hidden, counting is cleared and OnEndCountdown fires. ForceStopCountdown
 * halts every coroutine on this component and hides the text, while TriggerCountdownAction only
 * raises OnStartCountdown and starts nothing itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bolt;
using FMODUnity;
using Tanknarok.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

public class CountdownUI : MonoBehaviour
{
    private int counterTicks = 3;
    public float AdditionalDelay
    {
        get => additionalDelay;
        set => additionalDelay = value;
    }

    [SerializeField] private AnimationCurveVariable curve;
    public float additionalDelay = 1f;
    private bool counting;
    [EventRef][SerializeField] private string countDownSnd;
    
    public bool UseStartCountdown { get; set; } = true;
    public Action<float,float,int> OnStartCountdown; 
    public Action OnEndCountdown;
    private Vector3 initialCounterScale;
    [FormerlySerializedAs("countDownText")] [SerializeField] private TextMeshProUGUI countdownText;
    [SerializeField] private WaitingForPlayersUI waitingForPlayersText;

    private readonly Vector3 minCountdownTextSize = new Vector3(0.5f, 0.5f, 0.5f);
    
    private void Start()
    {
        HideText();
        // Captured after HideText; every countdown frame adds a curve-driven amount to this base
        // scale rather than multiplying it.
        initialCounterScale = countdownText.transform.localScale;
    }

    private void OnDestroy()
    {
      
    }

    public void ShowWaitingText()
    {
    }

    public void Preparing()
    {
        SetText("", false);
    }

    private void SetText(string text, bool playSound = true)
    {
        countdownText.gameObject.SetActive(true);
        countdownText.text = text;
    }

    public void HideText()
    {
        countdownText.gameObject.SetActive(false);
    }

    public void ForceStopCountdown() {
        StopAllCoroutines();
        HideText();
        counting = false;
    }

    public void StartCountDown (float spawnTime, float delay = 0f, float startOffset = 0f) {
        StartCoroutine (Countdown (spawnTime, delay, startOffset));
    } 
    
    /// <summary>
    /// Show countdown for set duration in seconds
    /// </summary>
    /// <param name="duration">How long the full countdown needs to be</param>
    public void StartCountDown(float duration) {
        StartCoroutine(Countdown(duration));
    }

    public void TriggerCountdownAction(int numOfPlayers, float spawnTime, float delay = 0f)
    {
        OnStartCountdown?.Invoke(spawnTime, delay, numOfPlayers);
    }

    private IEnumerator Countdown (float spawnTime, float delay = 0f, float startOffset = 0f) {

        GameManager.Playing = false;

        counting = true;

        // no use taking the delay offset time off the spawn time 
        if (startOffset >= delay) {
            // Delay and offset cancel each other: delay 1 with offset 2.5 leaves delay 0 and
            // offset 1.5, while delay 2 with offset 0.5 leaves delay 1.5 and offset 0.
            startOffset -= delay;
            delay = 0;
        } else if (startOffset < delay) {
            delay -= startOffset;
            startOffset = 0;
        }

        yield return new WaitForSeconds (delay);
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL)) {
            Debug.Log ("<color=red>GameManager.Playing: " + GameManager.Playing + "</color>", this);
        }

        // Example: spawnTime 3 over three ticks gives 1 second per tick, with the first tick
        // boundary at 1.
        float timePerTick = spawnTime / counterTicks;
        float nextTick = timePerTick;
        int countIndex = counterTicks;
        float timer = 0;

        // Skips whole ticks already covered by the offset. With 1 second per tick and offset 1.5,
        // one pass leaves timer 1, offset 0.5, nextTick 2 and countIndex 2. The comparison is
        // strict, so an offset of exactly 1 is not skipped here and is instead caught by the first
        // tick check in the loop.
        while (startOffset > timePerTick) {
            timer += timePerTick;
            startOffset -= timePerTick;
            nextTick += timePerTick;
            countIndex--;
        }

        timer += startOffset;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL)) {
            Debug.Log ("<color=red>Timer at Start: " + timer + " Time Per Tick: " + timePerTick + " - Next tick: " + nextTick + "</color>", this);
        }

        float timeAtLastTick = Time.time;
        
        // The sound for the first number plays before the loop, and later sounds play as the timer
        // crosses each nextTick.
        RuntimeManager.PlayOneShot(countDownSnd);
        
        while (timer < spawnTime) {
            
            if (timer >= nextTick) {
                RuntimeManager.PlayOneShot(countDownSnd);
                nextTick += timePerTick;
                countIndex--;
            }
            
            SetText(countIndex.ToString());

            // Scale with tick time, better at different spawntimes - 27-10-21
            var lerpFactor = 1f - Mathf.Max((nextTick - timer), 0) / timePerTick;
            // lerpFactor rises from 0 at the start of a tick to 1 at its end: with 1 second per
            // tick and 0.25 s left, it is 0.75. The curve value at that point is scaled by the
            // half-unit vector and added to the base scale.
            countdownText.transform.localScale = initialCounterScale + minCountdownTextSize * curve.Variable.Evaluate(lerpFactor);

            // Advances by the real time since the previous frame, clamped to spawnTime so the loop
            // ends exactly at spawnTime.
            timer = Mathf.Min(timer + (Time.time - timeAtLastTick), spawnTime);

            timeAtLastTick = Time.time;

            yield return null;
        }
        
        HideText();

        counting = false;
        OnEndCountdown?.Invoke();
    }
}
