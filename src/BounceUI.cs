/*
 * Periodically pulses a UI element's scale along an animation curve, optionally playing a sound
 * with each pulse. A coroutine started on enable waits a random delay, rewinds a shared timer and
 * then waits out one bounce, while Update advances that timer every frame and maps it through the
 * curve onto the scale. With the time option set, the first pulse after each enable starts at an
 * offset derived from game time.
 */
using UnityEngine;
using System.Collections;

public class BounceUI : MonoBehaviour {
    [SerializeField]
    private float animCurveWeight = 1.0f;
    [SerializeField]
    private float bounceDuration = 0.5f;
    [SerializeField]
    private float minDelay = 1.0f;
    [SerializeField]
    private float randomOffset = 0.5f;

    private State state = State.IDLE;

    [SerializeField]
    private AnimationCurveVariable bounceScale;

    private Vector3 defaultScale;

    private RectTransform rect;

    private float timer;
    private float targetDuration;

    [SerializeField]
    private bool bounceWithTime = false;
    private bool caughtUpWithTime = false;

    private float randomDelay;

    [SerializeField]
    [FMODUnity.EventRef]
    private string bounceSound;

    void Start() {
        rect = GetComponent<RectTransform>();
        defaultScale = rect.localScale;
        // Starting at full duration keeps the element at the curve's end value until the coroutine
        // starts the first pulse.
        timer = bounceDuration;
    }

    private void OnEnable() {
        caughtUpWithTime = false;
        StartCoroutine(Wait());
    }

    private void UpdateTimer() {
        timer += Time.deltaTime;
        // Clamping holds t at 1 once a pulse has run, so the scale rests at the curve's final
        // value between pulses.
        timer = Mathf.Min(timer, bounceDuration);
    }

    private void Bounce() {
        float t = timer / bounceDuration;
        float curveEval = bounceScale.Variable.Evaluate(t);
        float curveEvalWeighted = curveEval * animCurveWeight;

        rect.localScale = defaultScale + Vector3.one * curveEvalWeighted;
    }

    private void SetRandomDelay() {
        randomDelay = minDelay + UnityEngine.Random.Range(0.0f, randomOffset);
    }
 
    private IEnumerator Wait() {
        while (gameObject.activeSelf) {
            SetRandomDelay();
            yield return new WaitForSeconds(randomDelay);

            if (bounceWithTime && !caughtUpWithTime) {
                timer = bounceDuration;
                float timeNow = Time.time;

                // Set the timer to catch up with the global time 
                float ceiled = Mathf.CeilToInt(timeNow);
                // Example: at Time.time 3.3 with a 0.5 duration, ceiled is 4, rem is 0.7 % 0.5 =
                // 0.2, and this pulse begins 0.2 seconds into the curve.
                float rem = ((ceiled - timeNow) % bounceDuration);
                timer = rem;

                caughtUpWithTime = true;
            } else {
                timer = 0f;
            }

            if (bounceSound != "") {
                FMODUnity.RuntimeManager.PlayOneShot(bounceSound);
            }

            yield return new WaitForSeconds(bounceDuration);
        }
    }

    void Update() {
        UpdateTimer();

        Bounce();
    }


    private enum State {
        IDLE,
        BOUNCNIG
    }
}
