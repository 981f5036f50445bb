/*
 * Pulses the object's scale along the chosen axes on each metronome beat, following an animation
 * curve. OnEnable records the resting scale and subscribes to the beat. Each beat starts a
 * coroutine that rebuilds the scale from that resting value every frame. OnDisable unsubscribes
 * and restores the resting scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BounceBeat : MonoBehaviour
{
    [Header("Animation Curve")]
    [SerializeField] private AnimationCurve animCurve; 
    [Header("Axis to Scale")]
    [SerializeField] private bool x = false;
    [SerializeField] private bool y = false;
    [SerializeField] private bool z = false;

    private Vector3 originScale;

    void OnEnable()
    {
        originScale = transform.localScale;
        Metronome.BeatAction += Beat;
    }
    void OnDisable()
    {
        Metronome.BeatAction -= Beat;
        transform.localScale = originScale;
    }

    private void Beat(double bpm)
    {
        // Speed is beats per second, so 120 bpm gives 2. It serves as both the loop length and a
        // factor in the step, so each frame adds speed² × deltaTime. At 120 bpm the loop length is
        // 2, each frame adds 4 × deltaTime, and the pulse ends after 0.5 seconds.
        float speed = (float)bpm / 60f;
        StartCoroutine(CalcScale(speed));
    }
    
    private IEnumerator CalcScale(float speed)
    {
        float timer = speed;
        float elapsedTime = 0;

        while (elapsedTime < timer)
        {
            Vector3 scale = originScale;
            float limit = 0.5f;
            if (x)
            {
                // X and Z grow as the curve drops below 1 (origin × (2 − curve)), while Y follows
                // the curve directly; every axis is kept at 0.5 or more.
                scale.x = originScale.x + (originScale.x - (originScale.x * animCurve.Evaluate (1 - (elapsedTime / timer))));
                scale.x = Mathf.Max(scale.x, limit);
            }
            if (y)
            {
                scale.y = originScale.y * animCurve.Evaluate (1 - (elapsedTime / timer));
                scale.y = Mathf.Max(scale.y, limit);
            }
            if (z)
            { 
                scale.z = originScale.z + (originScale.z - (originScale.z * animCurve.Evaluate (1 - (elapsedTime / timer))));
                scale.z = Mathf.Max(scale.z, limit);
            }

            transform.localScale = scale;
            elapsedTime += timer * Time.deltaTime * speed;
            yield return null;
        }
    }
}
