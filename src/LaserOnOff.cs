/*
 * Runs a laser beam through a timed cycle and stretches a visual's y scale along an animation
 * curve as a warning before each firing. Online, Update pulls the timer and state from the
 * synchronizer each frame. CheckState then moves Offset to Off after startDelay, Off to On after
 * anticipationTime, and On back to Off after onTime. The server with a synchronizer writes each
 * transition to the synchronizer; otherwise it goes to local fields. Resetting anticipationTimer
 * to zero replays the warning animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Laser that cycles Offset, then Off (anticipation), then On. Online the server drives the state
/// and timer through BoltSyncronizeTimer; in single player it keeps them locally, and offline
/// the coroutine TurnOnOff runs the cycle.
/// </summary>
public class LaserOnOff : Saveable_Entity
{
    enum State
    {
        On,
        Off,
        Offset
    }

    // The characteristics of the laser prefab must be set on the prefab
    [SerializeField]
    LaserBeam laserPrefab;
    [SerializeField]
    Transform spawnPoint;
    LaserBeam laser;

    [Header("Interval")]
    public float startDelay = 0.0f;
    public float onTime = 4.0f;
    public float interval;
    [SerializeField]
    float anticipationTime = 1;
    float anticipationTimer;
    [SerializeField]
    AnimationCurveVariable anticipationAnimCurve;

    [SerializeField]
    float range = 10.0f;

    [SerializeField]
    Transform visual;
    Vector3 defaultScale;

    // Proceed when either network timer is running or not 
    bool ready = false;

    float timer;
    BoltSyncronizeTimer syncronizer;
    State state;

    public bool independent = true;

    IEnumerator Delay()
    {
        float deltaOffset = 0f;

        // Compensate for delay
        if (BoltNetwork.IsClient)
        {
            // Half the ping shortens the client's wait so that its start lines up with the
            // server's 2-second wait; a half-ping of 0.1 gives 1.9 seconds.
            deltaOffset = BoltNetwork.Server.PingNetwork / 2f;
        }

        if (BoltNetwork.IsClient)
        {
            yield return new WaitForSeconds(Mathf.Abs(2f - deltaOffset));
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        defaultScale = visual.localScale;
        anticipationTimer = anticipationTime;

        laser = Instantiate(laserPrefab, spawnPoint.position, spawnPoint.rotation, transform);
        laser.Range = range;
        laser.Active = false;
        // Single player keeps state and timer locally, as offline: its level entities are not
        // attached, so the synchronizer never ticks.
        state = State.Offset;
        if (!BoltNetwork.IsSinglePlayer)
            syncronizer = GetComponent<BoltSyncronizeTimer>();

        // The server restarts the shared cycle at Offset with a zeroed timer.
        if (BoltNetwork.IsServer && syncronizer != null)
        {
            syncronizer.ResetTimer();
            syncronizer.state.EnumState = (int)State.Offset;
        }

        // With independent false, ready stays unset here and Update does nothing.
        if (independent)
        {
            ready = true;
        }
    }

    /// <summary>
    /// Offline the coroutine TurnOnOff toggles the laser; CheckState only runs with Bolt.
    /// </summary>
    void Start()
    {
        // Offline, the same setup as in Delay runs at once, with no wait.
        if (BoltNetwork.IsRunning == false)
        {
            defaultScale = visual.localScale;
            anticipationTimer = anticipationTime;

            laser = Instantiate(laserPrefab, spawnPoint.position, spawnPoint.rotation, transform);
            laser.Range = range;
            laser.Active = false;
            state = State.Offset;

            StartCoroutine(TurnOnOff());

            ready = true;
            return;
        }

        StartCoroutine(Delay());
    }

    private void Update()
    {
        if (ready == false)
        {
            return;
        }

        if (BoltNetwork.IsRunning && syncronizer != null)
        {
            // Any local change that CheckState makes on a client with a synchronizer is
            // overwritten here on the next frame.
            timer = syncronizer.state.Time;
            state = (State)syncronizer.state.EnumState;
        }
        else
        {
            timer += Time.deltaTime;
        }

        if (BoltNetwork.IsRunning)
        {
            CheckState();
        }

        // anticipationTimer climbs each frame and is held within [0, anticipationTime], so t runs
        // from 0 to 1 once after each reset and then stays at 1. anticipationTime must be above
        // zero.
        anticipationTimer = Mathf.Clamp(anticipationTimer += Time.deltaTime, 0, anticipationTime);
        float t = anticipationTimer / anticipationTime;
        float scaleValue = anticipationAnimCurve.Variable.Evaluate(t);
        visual.localScale = new Vector3(defaultScale.x, defaultScale.y * scaleValue, defaultScale.z);
    }

    private void CheckState()
    {
        switch (state)
        {
            case State.Offset:
                // Offset ends only once; after that the cycle alternates Off and On. With onTime 4
                // and anticipationTime 1, the laser fires for 4 of every 5 seconds, and interval
                // plays no part online.
                if (timer >= startDelay)
                {
                    if (BoltNetwork.IsServer && syncronizer != null)
                    {
                        syncronizer.ResetTimer();
                        syncronizer.state.EnumState = (int)State.Off;
                    }
                    else
                    {
                        timer = 0f;
                        state = State.Off;
                    }
                    anticipationTimer = 0f;
                }
                break;
            case State.On:
                if (laser.Active == false)
                {
                    laser.Active = true;
                }

                if (timer >= onTime)
                {
                    laser.Active = false;

                    if (BoltNetwork.IsServer && syncronizer != null)
                    {
                        syncronizer.ResetTimer();
                        syncronizer.state.EnumState = (int)State.Off;
                    }
                    else if (syncronizer == null)
                    {
                        timer = 0f;
                        state = State.Off;
                    }
                    // Zeroing anticipationTimer on entering Off makes the warning play through the
                    // whole Off phase before the next On.
                    anticipationTimer = 0f;
                }
                break;
            case State.Off:
                if (laser.Active)
                {
                    laser.Active = false;
                }

                if (timer >= anticipationTime)
                {
                    if (BoltNetwork.IsServer && syncronizer != null)
                    {
                        syncronizer.ResetTimer();
                        syncronizer.state.EnumState = (int)State.On;
                    }
                    else if (syncronizer == null)
                    {
                        timer = 0f;
                        state = State.On;
                    }
                }
                break;
        }
    }

    private IEnumerator TurnOnOff()
    {
        // Offline cycle: after startDelay, each loop waits interval with the laser off, plays the
        // warning for anticipationTime, fires for onTime and switches off. With interval 2,
        // anticipationTime 1 and onTime 4, one loop lasts 7 seconds.
        yield return new WaitForSeconds(startDelay);

        while (true)
        {
            yield return new WaitForSeconds(interval);

            anticipationTimer = 0f;

            yield return new WaitForSeconds(anticipationTime);

            laser.Active = true;

            yield return new WaitForSeconds(onTime);

            laser.Active = false;
        }
    }
}
