/*
 * Pooled emitter of expanding rings built from RingConnection pieces. Start fills the pool with
 * ringPoolSize rings of density pieces each, all hidden. Emit is reached through the child trigger
 * or the EmitOnStart coroutine, on peers that are not clients. It takes the first inactive ring or
 * grows the pool, lays the ring's pieces around a circle of startRadius, and raises OnEmit on
 * networked hosts; ForceEmit does the same for a given index. Each frame Update advances every
 * ring's normalized distance, moves its pieces, retires rings past lifeTime or distance 1, and
 * animates the slammer. The event actions carry ring indices into the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FMODUnity;

public class ElectricRing : Saveable_Entity
{

	[SerializeField] private int density = 45;
	[SerializeField] private float startRadius = .4f;

	private float oldDistanceTraveled = 0.0f;


	/// <summary>
	/// Multiplies speed: travel per second is speed * realSpeed / 100 in normalized distance, so
	/// the defaults 10 and 1 give 0.1 per second and a ring reaches distance 1 after 10 seconds.
	/// </summary>
	private float realSpeed = 1;
	public float radius = 10;
    [Range(1,100)]
	public float speed = 10;
	public float lifeTime = 5;
	public float emitDelay = 2;

	[SerializeField] private float distanceTraveled = 0.0f;
	public float DistanceTraveled
	{
		get { return distanceTraveled; }
		set { distanceTraveled = value; }
	}

	/// <summary>
	/// Emit cooldown in seconds: Emit sets it to emitDelay, UpdateTimer counts it down, and Emit
	/// returns early while it is above zero.
	/// </summary>
	private float timer;

	/// <summary>
	/// Number of rings built in Start; Emit appends more when all are active, so the list only
	/// grows.
	/// </summary>
	[SerializeField] private int ringPoolSize = 2;
	private List<ElectricRingConnection> rings = new List<ElectricRingConnection>();

    private bool simulating = false;

	[SerializeField] private RingConnection ringConnectionPrefab;
	[SerializeField] private Transform emissionPoint;

	[Header("Emission")]
	public float emitOnStartDelay = 2;
	public bool emitOnStart = false;
	public float emitRate = 5;

	[Header("Looping")]
	public bool loop = false;

	[Header("Animation")]
	[SerializeField] private AnimationCurveVariable pulsatorRetractionAnimCurve;
	[SerializeField] private Transform slammer;
	private float retractionTimer;

	/// <summary>
	/// Period of UpdateAllRings, which raises OnUpdateRing for active rings every half second on
	/// top of the per-frame calls in UpdateActiveRings.
	/// </summary>
	private float updateInterval = 0.5f;
	private float updateTimer;

	IC_GeneralTrigger trigger;

	[System.Serializable]
	public class ElectricRingConnection
	{
		public HazardRing ring;
		public float distance;
		public float oldDistance;

		public void SetDistance(float f) { distance = f; }
		public void IncreaseDistance(float f) { distance += f; }
		public void SetOldDistance(float f) { oldDistance = f; }
	}

    public System.Action<int> OnEmit;
    public System.Action<int> OnUpdateRing;
    public System.Action<int> OnStopEmit;
    public System.Action<int> OnConnectionDestroyed;

    [Header("Audio")]
    [EventRef]
    [SerializeField] private string pulsateSnd;

    public int Density { get { return density; } }


    void Start()
    {
        SetupTrigger();

        for (int i = 0; i < ringPoolSize; i++)
			CreateRing();

		// Starting at emitDelay puts the slammer at the end of its curve (t = 1) until the first
		// emit resets the timer.
		retractionTimer = emitDelay;

        if (emitOnStart)
			StartCoroutine (EmitOnStart ());
	}
    void SetupTrigger()
    {
		trigger = GetComponentInChildren<IC_GeneralTrigger>();
		if(trigger != null)
        {
			trigger.Initialize();
			// TriggerPulse is unhooked again in OnDestroy.
			trigger.OnTriggered += TriggerPulse;
        }
	}
	void OnDestroy()
    {
		if (trigger != null)
			trigger.OnTriggered -= TriggerPulse;
	}
	/// <summary>
	/// Replaces the segment list of ring index and lets the ring refresh from it; index must
	/// already exist in the pool.
	/// </summary>
	public void SetActiveSegments(int index, bool[] segments)
    {
		rings[index].ring.activeSegments = segments.ToList();
		rings[index].ring.UpdateActiveSegments();
    }

	/// <summary>
	/// Returns the segments of the first active ring after CheckSegments refreshes them; with none
	/// active it returns ring 0's list without refreshing it.
	/// </summary>
	public bool[] GetActiveSegments()
    {
		for (int i = 0; i < rings.Count; i++)
		{
			if (rings[i].ring.active)
			{
				rings[i].ring.CheckSegments();
				return rings[i].ring.activeSegments.ToArray();
			}
		}

		return rings[0].ring.activeSegments.ToArray();
	}

	public void SetDistanceTraveled(int index, float dist, float frames)
    {
		// Saves the current distance as oldDistance before overwriting it.
		rings[index].SetOldDistance(rings[index].distance);
		rings[index].SetDistance(dist);
	}

	public float GetRingDistance(int index)
    {
		return rings[index].distance;
    }
    /// <summary>
    /// First active index, or 0 when none is active, so a result of 0 alone does not prove that
    /// ring 0 is active.
    /// </summary>
    public int GetActiveRing()
    {
		for (int i = 0; i < rings.Count; i++)
		{
			if (rings[i].ring.active)
			{
				return i;
			}
		}
		return 0;
    }
    void TriggerPulse(GameObject obj)
    {
		// Only hosts and offline games emit here; on clients the trigger does nothing.
		if (!BoltNetwork.IsClient)
			Emit();
	}

	IEnumerator EmitOnStart()
	{
		// Networked games first wait about 2 seconds; a client shortens this by half of
		// Server.PingNetwork, and Mathf.Abs keeps the wait non-negative.
		if (BoltNetwork.IsRunning)
		{

			float delay = 0;
			if (BoltNetwork.IsClient)
			{
				delay = BoltNetwork.Server.PingNetwork / 2;
			}
			if (BoltNetwork.IsClient)
			{
				yield return new WaitForSeconds(Mathf.Abs(2 - delay));
			}
			else
			{

				yield return new WaitForSeconds(2);
			}
		}

		yield return new WaitForSeconds (emitOnStartDelay);

		do
		{
			// Resetting here as well as in Emit restarts the slammer animation on clients, which
			// never call Emit.
			retractionTimer = 0;
			if (!BoltNetwork.IsClient)
				Emit();
			yield return new WaitForSeconds(emitRate);
		} while (loop && gameObject.activeSelf);
	}

	void CreateRing()
	{
		List<RingConnection> conns = new List<RingConnection>();

		var ringObj = new GameObject();
		ringObj.name = "Ring";

		// The container sits beside this object under the same parent rather than under this
		// transform.
		ringObj.transform.parent = transform.parent;

		for (int i = 0; i < density; i++)
		{
			var instance = Instantiate(ringConnectionPrefab, ringObj.transform);
			instance.SetParent(transform);
			instance.Initialize();
			// Pieces start at the emission point and hidden; Emit places them and shows them.
			instance.transform.position = emissionPoint.position;
			instance.SetLifeTime(lifeTime);
			// With speed 10 and realSpeed 1 each piece gets 0.1.
			instance.SetSpeed(this.realSpeed * speed/100);
			instance.SetRadius(radius);
			instance.gameObject.SetActive(false);

			conns.Add(instance);
		}

		var ringConnection = new ElectricRingConnection();
		var ring = new HazardRing(conns);
		ringConnection.ring = ring;
		ringConnection.distance = 0;
		rings.Add(ringConnection);
	}

	void Update()
	{
        if (simulating) return;

		updateTimer += Time.deltaTime;
		if(updateTimer >= updateInterval)
        {
			UpdateAllRings();
			updateTimer = 0;
        }

		// Order: the cooldown ticks, then rings move and retire, then the slammer pose follows the
		// retraction timer.
		UpdateTimer();
		UpdateActiveRings();
		Retract();
	}
    void UpdateAllRings()
    {
		for (int i = 0; i < rings.Count; i++)
		{
			if (rings[i].ring.active)
				OnUpdateRing?.Invoke(i);
		}
	}
    void Retract()
    {
		retractionTimer += Time.deltaTime;
		// Clamped so t stays in 0..1: with emitDelay 2, half a second after an emit t is 0.25, and
		// from 2 seconds on the slammer rests at the curve's end.
		retractionTimer = Mathf.Min(retractionTimer, emitDelay);

		float t = retractionTimer / emitDelay;

		Vector3 sLocalPos = slammer.localPosition;
		// Only the local y is driven by the curve; x and z are kept.
		sLocalPos.y = pulsatorRetractionAnimCurve.Variable.Evaluate(t);
		slammer.localPosition = sLocalPos;
	}
	void UpdateTimer()
	{
		if (timer > 0)
			timer -= Time.deltaTime;
	}

	private bool SimulateUpdate(int index, float frames)
    {
		if (rings[index].ring.active)
		{
			for (int j = 0; j < rings[index].ring.connections.Count; j++)
				rings[index].ring.connections[j].SimulateUpdate(frames, rings[index].oldDistance, Time.deltaTime * (this.speed * this.realSpeed / 100));
		}

		return true;
	}

	void UpdateActiveRings()
	{
		for (int i = 0; i < rings.Count; i++)
		{
			// Distance grows for every ring, active or not; Emit sets it back to 0 when the ring
			// is reused.
			var moveDist = Time.deltaTime * (this.speed * this.realSpeed / 100);
			rings[i].IncreaseDistance(moveDist);

			if (rings[i].ring.active)
			{
                OnUpdateRing?.Invoke(i);
                rings[i].ring.UpdateTimer();

				// Two independent limits: the ring's own timer against lifeTime, and distance 1.
				// Only the distance limit raises OnStopEmit.
				if (rings[i].ring.timer > lifeTime)
					rings[i].ring.Deactivate();
				if (rings[i].distance >= 1.0f)
                {
					rings[i].ring.Deactivate();
                    OnStopEmit?.Invoke(i);
                }
			}
			// The pieces of every ring, inactive ones included, are moved to the ring's current
			// distance.
			for (int j = 0; j < rings[i].ring.connections.Count; j++)
				rings[i].ring.connections[j].Move(rings[i].distance);
		}
	}

	public void DeactivateRing(int index)
	{
		rings[index].ring.Deactivate();
	}

	public void Emit()
	{
		if (timer > 0)
			return;
			
		retractionTimer = 0;
		timer = emitDelay;

		// With density 45 each piece spans 2π/45 rad, 8 degrees; piece i runs from i*8 to (i+1)*8
		// degrees, so the last piece closes the circle at 360.
		var angleStep = 2 * Mathf.PI / density;
		var angle = 0.0f;

		HazardRing ringObj = null;

		for (int i = 0; i < rings.Count; i++)
		{
			// The first inactive ring wins. Its index goes to OnEmit only on networked hosts,
			// since clients and single-player break before the invoke.
			if (!rings[i].ring.active)
			{
				ringObj = rings[i].ring;

				rings[i].SetDistance(0.0f);
                if (BoltNetwork.IsClient || BoltNetwork.IsSinglePlayer)
                    break;
                OnEmit?.Invoke(i);
				break;
			}
		}

		// All rings are busy, so the pool grows by one ring, which is used at its new last index.
		if (ringObj == null)
        {
			CreateRing();
			ringObj = rings[rings.Count - 1].ring;

			rings[rings.Count - 1].SetDistance(0.0f);

			if (!BoltNetwork.IsClient && !BoltNetwork.IsSinglePlayer)
            {
				OnEmit?.Invoke(rings.Count - 1);
			}
        }

		ringObj.Activate();

		List<RingConnection> conns = ringObj.connections;
		// Each ring was built with density pieces, which this loop indexes one to one.
		for (int i = 0; i < density; i++)
		{
			var conn = conns[i];

			conn.ResetConnection();

			var dir1 = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
			var dir2 = new Vector3(Mathf.Cos(angle + angleStep), 0, Mathf.Sin(angle + angleStep));

			angle += angleStep;

			conn.transform.position = emissionPoint.position;
			// Endpoints are offsets of startRadius along the piece's two edge directions; with
			// startRadius 0.4 and angle 0 the first point is (0.4, 0, 0).
			conn.SetPoints(dir1 * startRadius, dir2 * startRadius);
			conn.SetDirections(dir1, dir2);
			conn.gameObject.SetActive(true);
		}
		PlaySound(pulsateSnd);
	}

    /// <summary>
    /// Like Emit, but for a chosen index and without the cooldown check or OnEmit. An index at or
    /// past the pool size appends a single new ring rather than filling up to that index.
    /// </summary>
    public void ForceEmit (int index)
    {
		retractionTimer = 0;
		timer = emitDelay;

		var angleStep = 2 * Mathf.PI / density;
		var angle = 0.0f;

		HazardRing ringObj = null;

		if (index < rings.Count)
        {
			ringObj = rings[index].ring;

			rings[index].SetDistance(0.0f);
		} else
        {
			CreateRing();
			ringObj = rings[rings.Count - 1].ring;

			rings[rings.Count - 1].SetDistance(0.0f);
		}

		ringObj.Activate();


		List<RingConnection> conns = ringObj.connections;
		for (int i = 0; i < density; i++)
		{
			var conn = conns[i];

			conn.ResetConnection();

			var dir1 = new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
			var dir2 = new Vector3(Mathf.Cos(angle + angleStep), 0, Mathf.Sin(angle + angleStep));

			angle += angleStep;

			conn.transform.position = emissionPoint.position;
			conn.SetPoints(dir1 * startRadius, dir2 * startRadius);
			conn.SetDirections(dir1, dir2);
			conn.gameObject.SetActive(true);
		}
		PlaySound(pulsateSnd);
	}
	/// <summary>
	/// Fires an FMOD one-shot event at this object's position.
	/// </summary>
	void PlaySound(string clip)
    {
        RuntimeManager.PlayOneShot(clip, transform.position);
    }
}
