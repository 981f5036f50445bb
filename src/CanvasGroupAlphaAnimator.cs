/*
 * Fades a CanvasGroup's alpha between zero and maxAlpha over fadeDuration. Toggle sets the target
 * state and notifies OnToggle, and Update then moves a timer toward fadeDuration or zero each
 * frame and maps it onto alpha; Force jumps straight to the end state. Listed scripts are enabled
 * as soon as the group turns on and are disabled only when a fade-out reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupAlphaAnimator : MonoBehaviour {
    bool active;
    CanvasGroup canvasGroup;
    [SerializeField] bool startActive;
    [SerializeField] bool fadeOnStart;
    [SerializeField] float startDelay;

    [SerializeField] private float fadeDuration = 0.5f;
    [SerializeField] private float maxAlpha = 1.0f;

    float timer;

    [SerializeField] List<MonoBehaviour> scripts = new List<MonoBehaviour>();

    float directionMultiplier = 1f;

    public Action<bool> OnToggle;

    void Start() {
        if (!fadeOnStart) {
            Force(startActive);
        } else if (fadeOnStart && startDelay == 0) {
            Toggle(startActive);
        } else if (fadeOnStart && startDelay > 0) {
            Toggle(startActive, true);
        }
    }

    IEnumerator StartDelayed(bool value) {
        yield return new WaitForSeconds(startDelay);

        // Skips the toggle if the state already matches by the time the delay ends.
        if (value != active) {
            Toggle(value);
        }
    }
    
    public void Toggle(bool value, bool delayed = false) {
        if (delayed) StartCoroutine(StartDelayed(value));
        else {
            // A toggle now overrides one still waiting for its delay.
            StopAllCoroutines();
            active = value;

            if (value) ToggleScripts(true);

            OnToggle?.Invoke(value);
        }
    }

    public void Force(bool value) {
        Toggle(value);
        ToggleScripts(value);

        // Putting the timer at its end point leaves Update nothing to fade.
        timer = active ? fadeDuration : 0;
        UpdateCanvasGroup();
    }
    
    void Update() {
        directionMultiplier = active ? 1 : -1;

        if ((timer > 0f && directionMultiplier == -1f) || 
            (timer < fadeDuration && directionMultiplier == 1f)) {
            timer = Mathf.Clamp(timer + Time.deltaTime * directionMultiplier, 0, fadeDuration);
            UpdateCanvasGroup();

            if (timer == 0 && directionMultiplier == -1f) {
                ToggleScripts(false);
            }
        }
    }

    private void ToggleScripts(bool value) {
        foreach (MonoBehaviour script in scripts) {
            script.enabled = value;
        }
    }

    private void UpdateCanvasGroup() {
        if (canvasGroup == null) {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // Example: timer 0.2 of a 0.5 duration with maxAlpha 1 gives alpha 0.4, reaching 1 after
        // 0.3 more seconds of fading in.
        float completion = timer / fadeDuration;
        canvasGroup.alpha = Mathf.Lerp(0, maxAlpha, completion);
    }
}
