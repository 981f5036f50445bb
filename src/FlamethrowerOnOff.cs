/*
 * Both paths build the same flame: an instance of flamePrefab at spawnPoint, parented here, with
 * range cast to int and the flame off. Offline, Start does this at once; with Bolt running, Delay
 * does it after a roughly two-second wait and then fetches the synchroniser. ready gates Update,
 * which adopts synced state changes, lets CheckState advance the host's state, and rescales the
 * visual on y every frame from anticipationTimer through the curve. With independent false nothing
 * sets ready, so Activate and Deactivate are then the only switches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flamethrower cycling through Offset, Off and On. On the network the host drives the state
/// through BoltSyncronizeTimer and everyone reacts to changes; offline, TurnOnOff runs the cycle.
/// </summary>
public class FlamethrowerOnOff : Saveable_Entity
{
    private enum State { On, Off, Offset }

    [Header("Interval")]
    public float startDelay = 0;
    public float interval = 0;
    public bool independent = true;

    public float onTime = 4.0f;
    public float anticipationTime = 1.0f;
    private float anticipationTimer = 0;
    [SerializeField] private AnimationCurveVariable anticipationAnimCurve;

    [SerializeField] Flamethrower flamePrefab;
    [SerializeField] private Transform spawnPoint;

    [SerializeField] private ParticleSystem flameBurst;

    private Flamethrower flame;

    public double range = 10;

    [SerializeField] private Transform visual;
    private Vector3 defaultScale;

    bool ready;
    float timer;

    BoltSyncronizeTimer syncronizer;
    /// <summary>
    /// Starts as On, the enum's zero value, so Update reacts as soon as the synced value is
    /// anything other than On.
    /// </summary>
    State state;

	private IEnumerator Delay()
	{
		float travelTime = 0;
		// A client shortens the two-second wait by half the server ping, and Mathf.Abs keeps the
		// wait non-negative if that half exceeds two.
		if (BoltNetwork.IsClient)
			travelTime = BoltNetwork.Server.PingNetwork / 2.0f;

		if (BoltNetwork.IsClient)
			yield return new WaitForSeconds(Mathf.Abs(2.0f - travelTime));
		else
			yield return new WaitForSeconds(2.0f);

		defaultScale = visual.localScale;
		anticipationTimer = anticipationTime;

		flame = Instantiate(flamePrefab, spawnPoint.position, spawnPoint.rotation, transform);

		flame.gameObject.SetActive(true);
		flame.Range = (int)range;
		flame.Active = false;

        syncronizer = GetComponent<BoltSyncronizeTimer>();

        // Only the host seeds the synced state, so the cycle begins in Offset.
        if (BoltNetwork.IsServer)
        {
            syncronizer.ResetTimer();
            syncronizer.state.EnumState = (int)State.Offset;
        }

        if (independent)
            ready = true;
	}

	/// <summary>
	/// These base-class overrides switch the flame directly, without touching state or the synced
	/// value.
	/// </summary>
	public override void Activate()
	{
		flameBurst.Play();

		flame.Active = true;
	}

	public override void Deactivate()
	{
		flame.Active = false;
	}

	//Init
	void Start()
    {
		if (BoltNetwork.IsRunning == false)
		{
			defaultScale = visual.localScale;
			anticipationTimer = anticipationTime;

			flame = Instantiate(flamePrefab, spawnPoint.position, spawnPoint.rotation, transform);

			flame.gameObject.SetActive(true);
			flame.Range = (int)range;
			flame.Active = false;

            if (independent)
            {
                ready = true;
                StartCoroutine(TurnOnOff());
            }
		}
		else
		{
			StartCoroutine(Delay());
		}
    }

    //Update
    void Update()
    {
        if (!ready)
            return;

        timer += Time.deltaTime;

        // On any change of the synced value, the local copy is adopted and timer restarts, so each
        // stage is timed from when this peer saw it. The Off case also restarts anticipationTimer
        // so the visual regrows.
        if (BoltNetwork.IsRunning == true && syncronizer != null && (State)syncronizer.state.EnumState != state)
        {
            state = (State)syncronizer.state.EnumState;
            timer = 0;
            switch (state)
            {
                case State.On:
                    flameBurst.Play();
                    flame.Active = true;
                    break;
                case State.Offset:
                    flame.Active = false;
                    break;
                default:
                    flame.Active = false;
                    anticipationTimer = 0;
                    break;
            }
        }

        // Only the host writes new values here, and it picks up its own change through the
        // comparison above on a later frame.
        CheckState();

        //GROW RADIUS OF FLAME FROM ZERO
        anticipationTimer = Mathf.Clamp(anticipationTimer += Time.deltaTime, 0.0f, anticipationTime);

        float percentage = anticipationTimer / anticipationTime;
        float newScale = anticipationAnimCurve.Variable.Evaluate(percentage);

        visual.localScale = new Vector3(defaultScale.x, defaultScale.y * newScale, defaultScale.z);
    }

    private void CheckState()
    {
        // Host timeline: Offset for startDelay, then Off for anticipationTime, On for onTime, then
        // back to Off; interval plays no part here. Offline, IsServer is false, so nothing in this
        // switch changes state.
        switch (state)
        {
            case State.Offset:
                if (timer >= startDelay && BoltNetwork.IsServer)
                {
                    syncronizer.state.EnumState = (int)State.Off;
                    return;
                }

                break;
            case State.On:
                if (timer >= onTime && BoltNetwork.IsServer)
                {
                    syncronizer.state.EnumState = (int)State.Off;
                    return;
                }

                break;
            case State.Off:
                if (timer >= anticipationTime && BoltNetwork.IsServer)
                {
                    syncronizer.state.EnumState = (int)State.On;
                }
                break;
            default:
                return;
        }
    }

    //Turn on off coroutine
    IEnumerator TurnOnOff()
    {
        // Each offline loop waits interval, then anticipationTime while the visual regrows from
        // anticipationTimer 0, then onTime with the flame on. With the defaults 0, 1 and 4, one
        // loop takes five seconds.
        yield return new WaitForSeconds(startDelay);

        while (true)
        {
            yield return new WaitForSeconds(interval);

            anticipationTimer = 0;
            yield return new WaitForSeconds(anticipationTime);

            flameBurst.Play();
            flame.gameObject.SetActive(true);
            flame.Active = true;

            yield return new WaitForSeconds(onTime);

            flame.Active = false;
        }
    }
}
