/*
 * Runs a set of pistons through a repeating crush cycle. Start records each piston's rest position
 * and disables its child collider. Delay waits out a start offset and begins the first Crush,
 * after which Update starts a new Crush every interval once the previous one has finished. Crush
 * pushes each piston along its own forward by anticipationCurve, enables the colliders once the
 * stroke passes 0.5 and disables them after the stroke, then waits and runs Retract. Networked
 * clients never run the timer, and their waits are shortened by half the server ping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class Crusher : Saveable_Entity
{
    [SerializeField]
    private float anticipationTime = 1.5f;
    [SerializeField]
    private float interval = 3f;

    [Header("Piston")]
    [SerializeField] private List<Transform> crushers = new List<Transform>();
    List<Collider> colliders = new List<Collider>();

    List<Vector3> startPositions = new List<Vector3>();

    [SerializeField]
    private ParticleSystem explosionParticle;

    [SerializeField]
    private AnimationCurveVariable anticipationCurve;

    [SerializeField]
    private AnimationCurveVariable retractCurve;

    private float timer;

    [Header("Audio")]
    [EventRef]
    [SerializeField]
    private string windupSound;
    [EventRef]
    [SerializeField]
    private string crushSound;

    bool active = false;
    bool collidersActivated = false;
    bool crushing = false;

    public Action OnAnticipate;

    /// <summary>
    /// Offline there is no wait and the server waits 2 s. A client waits 2 minus half of
    /// PingNetwork, so a PingNetwork of 0.2 gives 1.9 s.
    /// </summary>
    IEnumerator Delay()
    {
        if (BoltNetwork.IsRunning)
        {
            float ping = 0;
            if (BoltNetwork.IsClient)
                ping = BoltNetwork.Server.PingNetwork / 2;
            if (BoltNetwork.IsClient)
            {
                yield return new WaitForSeconds(Mathf.Abs(2f - ping));
            }
            else
                yield return new WaitForSeconds(2f);
        }

        active = true;
        StartCoroutine(Crush());
    }

    private void Start()
    {
        for (int i = 0; i < crushers.Count; i++)
        {
            startPositions.Add(crushers[i].position);
            colliders.Add(crushers[i].GetComponentInChildren<Collider>());
            colliders[i].enabled = false;
        }

        SetActiveColliders(false);

        StartCoroutine(Delay());
    }

    private void Update()
    {
        // && binds before ||, so this returns on networked clients and also before Delay sets
        // active.
        if (BoltNetwork.IsRunning && BoltNetwork.IsClient || !active)
            return;

        timer += Time.deltaTime;
        // The timer keeps counting during a crush but resets only when a new crush starts. With
        // the defaults a server cycle lasts about 4.5 s (1 + 1.5 + 1 + 1), which is longer than
        // interval 3, so the next crush begins as soon as crushing clears.
        if (timer >= interval && !crushing)
        {
            timer = 0f;
            StartCoroutine(Crush());
        }
    }

    /// <summary>
    /// Starts a cycle regardless of the timer or the crushing flag.
    /// </summary>
    public void ActivateFromEvent()
    {
        StartCoroutine(Crush());
    }

    IEnumerator Crush()
    {
        crushing = true;

        // OnAnticipate is raised only by a non-client in a running, non-single-player session.
        if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
        {
            if (!BoltNetwork.IsClient)
                OnAnticipate?.Invoke();
        }

        if (BoltNetwork.IsServer)
            yield return new WaitForSeconds(1f);
        else if (BoltNetwork.IsClient)
            yield return new WaitForSeconds(1f - BoltNetwork.Server.PingNetwork / 2);

        RuntimeManager.PlayOneShot(windupSound, transform.position);

        float t = 0f;

        while (t < anticipationTime)
        {
            t += Time.deltaTime;

            float pos = anticipationCurve.Variable.Evaluate(t);

            // The flag makes the colliders switch on only once per stroke, on the first frame the
            // curve passes 0.5.
            if (pos > 0.5f && !collidersActivated)
            {
                SetActiveColliders(true);
            }

            for (int i = 0; i < crushers.Count; i++)
            {
                crushers[i].position = startPositions[i] + crushers[i].forward * pos;
            }
            yield return null;
        }

        explosionParticle.Play();

        ScreenShaker.AddTrauma(10);
        RuntimeManager.PlayOneShot(crushSound, transform.position);

        SetActiveColliders(false);

        // The timer does not start a new Crush until Retract has finished, so only one cycle
        // writes the piston positions at a time.
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(Retract());
        crushing = false;
    }

    IEnumerator Retract()
    {
        float t = 0;

        while (t < 1f)
        {
            t += Time.deltaTime;

            for (int i = 0; i < crushers.Count; i++)
            {
                crushers[i].position = startPositions[i] + crushers[i].forward * retractCurve.Variable.Evaluate(t);
            }
            yield return null;
        }
    }

    /// <summary>
    /// collidersActivated records the last requested state for Crush. colliders lines up by index
    /// with crushers.
    /// </summary>
    void SetActiveColliders(bool activate)
    {
        if (collidersActivated != activate)
        {
            collidersActivated = activate;
        }

        foreach (var collider in colliders)
        {
            collider.enabled = activate;
        }
    }
}
