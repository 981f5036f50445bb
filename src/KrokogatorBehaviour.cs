/*
 * Runs a networked creature as a state machine that wanders, chases and leaps at targets, bites
 * tanks, and is stunned when a leap hits something else. FixedUpdate runs the movement step for
 * the current KrokogatorState and then eases the speed multiplier. Update does the raycast
 * sensing, bite checks and gravity, but only once after each FixedUpdate. Every transition goes
 * through ChangeKrokogatorState, which stops stun particles when leaving STUNNED and sets up
 * sounds, timers, speed targets and the chase target for the new state. The shared timer field is
 * reused by the IDLE, LEAP, BITING_TARGET, STUNNED and RECOVER_FROM_BITE steps.
 */
using Bolt;
using UnityEngine;


public class KrokogatorBehaviour : EntityBehaviour<IKrokogator>
{
	/// <summary>
	/// Flow as coded: IDLE goes to SEARCHING; SEARCHING and TARGETLOST go to CHASING once a visible
	/// target is found; CHASING goes to LEAP; CHASING or LEAP go to BITING_TARGET on a player-layer
	/// hit; LEAP goes to STUNNED on any other hit; BITING_TARGET goes to RECOVER_FROM_BITE and then
	/// back to SEARCHING.
	/// </summary>
	public enum KrokogatorState { IDLE, SEARCHING, CHASING, LEAP, BITING_TARGET, RECOVER_FROM_BITE, STUNNED, TARGETLOST }

	#region variables
	/// <summary>
	/// Start overrides this with IDLE, so the creature never runs a SEARCHING step before its idle
	/// time.
	/// </summary>
	KrokogatorState krokogatorState = KrokogatorState.SEARCHING;
	KrokogatorState lastKrokogatorState;
	Rigidbody rbody;

	[Header("General")]
	public Players owner = Players.NONE;

	[Header("Target")]
	[SerializeField]
	Transform chaseTarget;
	/// <summary>
	/// Updated only when the line-of-sight ray in SearchForCurrentTarget reaches the chase target;
	/// TARGETLOST walks to this point.
	/// </summary>
	Vector3 targetLastSeen;
	Vector3 targetDirection;
	Vector3 currentDirection;
	float currentRotationAngle;
	float targetRotationAngle;

	[Header("Body Parts")]
	[SerializeField]
	KrokogatorLegStepper[] legs;
	[SerializeField]
	KrokogatorHead head;
	[SerializeField]
	KrokogatorTorso torso;

	[Header("Movement")]
	[SerializeField]
	float primaryMoveSpeed = 10;
	[SerializeField]
	[Tooltip("There is a slight variation in speed over the normal speed. This is secondaryMoveSpeed * perlinNoise")]
	float secondaryMoveSpeed = 5;
	/// <summary>
	/// The target is set on each state entry, and the current value moves toward it at 1 unit per
	/// second in UpdateAcceleration. For example, going from 0 to the SEARCHING target of 0.5 takes
	/// half a second.
	/// </summary>
	float targetBaseSpeedMultiplier = 0;
	float currentBaseSpeedMultiplier = 0;
	float maxBaseSpeedMultiplier = 1;
	[SerializeField]
	LayermaskVariable worldCollisionMask;
	float gravity = -9;
	/// <summary>
	/// Only y is used. ApplyGravity keeps it between gravity (-9) and 0, and MoveBody adds it to
	/// the velocity.
	/// </summary>
	Vector3 gravityVel = Vector3.zero;
	/// <summary>
	/// Mirrors whether FreezePositionY is currently set on the rigidbody, so the ground snap in
	/// ApplyGravity happens once per landing.
	/// </summary>
	bool constrainY;
	[SerializeField]
	MotorShake shaker;
	[SerializeField]
	AnimationCurveVariable secondarySpeedCurve;
	[SerializeField]
	float chaseThreshold = 2;

	[Header("Rotation")]
	[SerializeField]
	float angularSpeed = 10;

	[Header("Search")]
	[SerializeField]
	float attackRadius = 5;
	[SerializeField]
	LayermaskVariable targetSearchLayerMask;
	[SerializeField]
	LayermaskVariable attackLayerMask;
	[SerializeField]
	Transform searchTempTarget;

	[Header("Chase")]
	[SerializeField]
	float chaseRadius = 8;

	[Header("Leap")]
	[SerializeField]
	bool doLeaps = true;
	[SerializeField]
	AnimationCurveVariable leapLerpCurve;
	[SerializeField]
	float leapDuration = 1;
	[SerializeField]
	float leapDistance = 10;
	float targetInSightTime;
	/// <summary>
	/// Seconds the leap conditions must hold. Entering LEAP resets the counter to 0, and so does
	/// any check that fails.
	/// </summary>
	float targetInSightTimeTarget = 0.15f;
	Vector3 leapStartingPoint;
	Vector3 leapEndPoint;
	float currentLeapLerp = 0;

	[Header("Bite")]
	[SerializeField]
	float biteReachRadius = 2;
	[SerializeField]
	float biteDuration = 5;
	[SerializeField]
	float biteAngleThreshold = 9;
	TankBehaviour biteTargetTank;
	Vector3 bitePositionOffset;
	Quaternion biteRotationOffset;
	[SerializeField]
	Transform jumpTransform;
	Vector3 currentJumpPosition;
	/// <summary>
	/// Horizontal gap kept from the bite point while latched. Together with 0.5 it also sets the
	/// shortest bite ray in TryBite.
	/// </summary>
	float latchOffset = 0.3f;
	[SerializeField]
	float recoveryDuration = 1;
	[SerializeField]
	float chaseTimeBeforeBite = 2;
	/// <summary>
	/// allowBite turns true after chaseTimeBeforeBite seconds spent in CHASING. It stays true until
	/// ResetAllowBite runs on entry to CHASING or RECOVER_FROM_BITE.
	/// </summary>
	float biteTimer = 0;
	bool allowBite = false;

	[Header("Damage")]
	[SerializeField]
	int damage = 5;
	/// <summary>
	/// Set on entry to BITING_TARGET as biteDuration / damageCountDuringDuration. For example, 5 /
	/// 5 gives one hit per second.
	/// </summary>
	float damageFrequency;
	[Tooltip("How many times during duration should a damage be triggered")]
	[SerializeField]
	int damageCountDuringDuration = 5;
	float damageTimer;

	[Header("Stun")]
	[SerializeField]
	float stunnedDuration = 2;
	[SerializeField]
	ParticleSystem stunnedParticles;

	[Header("Idle")]
	[SerializeField]
	float idleDuration = 2;
	BoxCollider boxCollider;
	int playerLayer;

	/// <summary>
	/// Seconds before MoveWhileSearching picks a new wander point, even if the current one has not
	/// been reached.
	/// </summary>
	float updateFreq = 3;
	float timer = 0;

	[Header("Sound")]
	[SerializeField]
	FMODUnity.StudioEventEmitter legsAudioSource;
	[FMODUnity.EventRefAttribute]
	[SerializeField]
	string bitingSnd;
	[FMODUnity.EventRefAttribute]
	[SerializeField]
	string stunnedSnd;
	[FMODUnity.EventRefAttribute]
	[SerializeField]
	string leapSnd;

	[Header("Debug")]
	[SerializeField]
	Transform leapStartPointTrans;
	[SerializeField]
	Transform leapEndPointTrans;
	[SerializeField]
	Transform stunImpactPointTrans;
	/// <summary>
	/// Set at the end of each FixedUpdate and cleared by Update, so sensing runs once per physics
	/// step however many frames are drawn.
	/// </summary>
	bool fixedUpdate;
	Ray ray;
	RaycastHit hit;
	[SerializeField]
	float velocityLerp = 4;

	[Header("Destruction")]
	[SerializeField]
	ParticleSystem destroyedParticle;
	bool useDestroyParticle;

	public ShotInfo ShotInfo { get; set; }
	public System.Action<KrokogatorBehaviour> OnKrokogatorDestroyed;

	#endregion

	#region Public Methods
	public KrokogatorState GetKrokogatorState()
	{
		return krokogatorState;
	}

	/// <summary>
	/// biteTargetTank is assigned only in TryBite and not cleared anywhere here, so this keeps
	/// returning the last bitten tank's player after the bite ends.
	/// </summary>
	public Players GetTargetPlayerID()
	{
		if (biteTargetTank != null)
		{
			return biteTargetTank.Player;
		}
		else
		{
			return Players.NONE;
		}
	}

	public KrokogatorHead GetHead()
	{
		return head;
	}

	public Vector3 GetTargetDirection()
	{
		return targetDirection;
	}

	public Vector3 GetBitePositionOffset()
	{
		return bitePositionOffset;
	}

	#endregion

	/// <summary>
	/// Lowers the centre of mass to -0.1 on y. It detaches the debug markers and the wander target
	/// so their world positions stay fixed while the body moves, then enters IDLE.
	/// </summary>
	private void Start()
	{
		rbody = GetComponent<Rigidbody>();
		rbody.centerOfMass = new Vector3(0, -0.1f, 0);
		boxCollider = GetComponent<BoxCollider>();
		playerLayer = LayerMask.NameToLayer("Player");
		currentDirection = Vector3.zero;
		targetDirection = currentDirection;
		currentRotationAngle = rbody.rotation.eulerAngles.y;
		targetRotationAngle = currentRotationAngle;
		// Records SEARCHING before the switch to IDLE, so the first FixedUpdate sees a change and
		// sets the shaker state.
		lastKrokogatorState = krokogatorState;
		targetInSightTime = Random.Range(1f, 2f);
		leapStartPointTrans.SetParent(null);
		leapEndPointTrans.SetParent(null);
		searchTempTarget.SetParent(null);
		ChangeKrokogatorState(KrokogatorState.IDLE);
	}

	/// <summary>
	/// Called by Bolt when the entity detaches. The helpers unparented in Start are not children
	/// any more, so they are destroyed here. Subscribers are notified once and then cleared.
	/// </summary>
	public override void Detached()
	{
		Destroy(leapStartPointTrans.gameObject);
		Destroy(leapEndPointTrans.gameObject);
		Destroy(searchTempTarget.gameObject);
		OnKrokogatorDestroyed?.Invoke(this);
		OnKrokogatorDestroyed = null;
	}

	public void DestroyKrokogator()
	{
		// Unparented so the particle can keep playing after the body is removed.
		destroyedParticle.transform.SetParent(null);
		destroyedParticle.Play();
		legsAudioSource.Stop();
	}

	private void FixedUpdate()
	{
		if (lastKrokogatorState != krokogatorState)
		{
			// Runs only on a state change: shaking is on in CHASING and off in every other state.
			shaker.ToggleShake(krokogatorState == KrokogatorState.CHASING);
			lastKrokogatorState = krokogatorState;
		}

		switch (krokogatorState)
		{
			case KrokogatorState.IDLE:
				Idle();
				break;
			case KrokogatorState.SEARCHING:
				MoveWhileSearching();
				break;
			case KrokogatorState.CHASING:
				ChaseTarget();
				break;
			case KrokogatorState.LEAP:
				// Leap progress runs from 0 to 1. For example, with leapDuration 1, after 0.5 s t
				// is 0.5 and the curve gives the lerp fraction. On the final step the state is
				// already CHASING, so ChaseTarget takes its non-leap path.
				timer = Mathf.Min(timer + Time.fixedDeltaTime, leapDuration);
				if (timer == leapDuration)
				{
					ChangeKrokogatorState(KrokogatorState.CHASING);
				}
				float t = timer / leapDuration;
				var evalResult = leapLerpCurve.Variable.Evaluate(t);
				currentLeapLerp = Mathf.Lerp(0, 1, evalResult);
				ChaseTarget();
				break;
			case KrokogatorState.BITING_TARGET:
				BitingTarget();
				break;
			case KrokogatorState.STUNNED:
				Stunned();
				break;
			case KrokogatorState.TARGETLOST:
				// Unlike CalculateTargetDirection, this keeps the real height difference. The body
				// still moves for the step in which it comes within 0.5 units.
				targetDirection = targetLastSeen - rbody.position;
				if (targetDirection.magnitude < 0.5f)
				{
					ChangeKrokogatorState(KrokogatorState.SEARCHING);
				}
				MoveTowardsLastSeenPosition();
				break;
			case KrokogatorState.RECOVER_FROM_BITE:
				// Velocity and spin are zeroed every step, holding the body in place for
				// recoveryDuration.
				StandStill();
				timer = Mathf.Min(timer + Time.fixedDeltaTime, recoveryDuration);
				if (timer == recoveryDuration)
				{
					ChangeKrokogatorState(KrokogatorState.SEARCHING);
				}
				head.BobbleHead();
				break;
		}

		// Runs after every state's step, so speed easing continues whatever the state.
		UpdateAcceleration();

		fixedUpdate = true;
	}

	void Update()
	{
		if (fixedUpdate)
		{
			fixedUpdate = false;

			switch (krokogatorState)
			{
				case KrokogatorState.SEARCHING:
				case KrokogatorState.TARGETLOST:
					SearchForNewTarget();
					break;
				case KrokogatorState.CHASING:
				case KrokogatorState.LEAP:
					SearchForCurrentTarget();
					TryBite();
					break;
			}
			// Runs after the state switch, so gravityVel for the next MoveBody reflects the
			// current ground check.
			ApplyGravity();
		}
		// Runs every frame, so the bite delay counts in real time rather than in physics steps.
		UpdateAllowBiteTimer();
	}

	/// <summary>
	/// Casts 1 unit down against the world mask. Ground more than 0.3 away, or no ground within 1,
	/// frees Y and adds gravity at -9 per second, down to -9. Closer ground zeroes the fall speed
	/// and, once per landing, snaps to a world height of 0.3 above the hit point and freezes Y.
	/// </summary>
	void ApplyGravity()
	{
		Ray gravityRay = new Ray(rbody.position, Vector3.down);
		RaycastHit h;
		if (Physics.Raycast(gravityRay, out h, 1, (int)worldCollisionMask.Variable))
		{
			Debug.DrawRay(gravityRay.origin, Vector3.down);
			if (h.collider != null)
			{
				if (h.distance > 0.3f)
				{
					FreezeRigidbodyYPosition(false);
					gravityVel.y = Mathf.Clamp(gravityVel.y + Time.deltaTime * gravity, gravity, 0);
				}
				else
				{
					gravityVel.y = 0;
					if (!constrainY)
					{
						var p = h.point;
						p.y = 0.3f;
						rbody.position = p;
						FreezeRigidbodyYPosition(true);
					}
				}
			}
		}
		else
		{
			FreezeRigidbodyYPosition(false);
			gravityVel.y = Mathf.Clamp(gravityVel.y + Time.deltaTime * gravity, gravity, 0);
		}
	}

	/// <summary>
	/// Rotation on X and Z is frozen either way, so the body can only turn around Y.
	/// </summary>
	void FreezeRigidbodyYPosition(bool freezeYposition)
	{
		if (freezeYposition)
		{
			rbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
			constrainY = true;
		}
		else
		{
			constrainY = false;
			rbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		}
	}

	void UpdateAllowBiteTimer()
	{
		if (krokogatorState == KrokogatorState.CHASING && !allowBite)
		{
			biteTimer += Time.deltaTime;
			allowBite = biteTimer >= chaseTimeBeforeBite;
		}
	}

	void PlayAudio(string leapSnd)
	{
		// The parameter shadows the leapSnd field, and callers pass any of the three sound fields.
		FMODUnity.RuntimeManager.PlayOneShot(leapSnd, transform.position);
	}

	void UpdateAcceleration()
	{
		// A step of fixedDeltaTime per physics step means a change of 1 unit per second.
		currentBaseSpeedMultiplier = Mathf.MoveTowards(currentBaseSpeedMultiplier, targetBaseSpeedMultiplier, Time.fixedDeltaTime);
	}

	void FinishBite()
	{
		ChangeKrokogatorState(KrokogatorState.RECOVER_FROM_BITE);
	}

	void Idle()
	{
		MoveBody();
		timer = Mathf.Min(timer + Time.fixedDeltaTime, idleDuration);
		if (timer == idleDuration)
		{
			ChangeKrokogatorState(KrokogatorState.SEARCHING);
		}
	}

	float lastMoveUpdateTimeStamp;

	/// <summary>
	/// A new wander point is chosen on the first call (timestamp still 0), when within 0.3 units of
	/// the point, or after updateFreq seconds. It is a flat random direction 2 to 4 units from the
	/// body. Passing false keeps the jaw at rest.
	/// </summary>
	void MoveWhileSearching()
	{
		float d = Vector3.Distance(rbody.position, searchTempTarget.position);
		if (lastMoveUpdateTimeStamp == 0 || d < 0.3f || Time.time > lastMoveUpdateTimeStamp + updateFreq)
		{

			var temp = Random.insideUnitSphere;
			temp.y = 0;
			temp = temp.normalized;
			temp *= Random.Range(2f, 4f);

			searchTempTarget.position = rbody.position + temp;
			chaseTarget = searchTempTarget;
			lastMoveUpdateTimeStamp = Time.time;
		}
		ChaseTarget(false);
	}

	/// <summary>
	/// The target counts as lost if it is beyond chaseRadius or another collider on the attack mask
	/// blocks the ray. If the ray hits nothing, the state is left unchanged. A leap needs bites
	/// allowed, leaps enabled, CHASING, distance under biteReachRadius, and velocity within
	/// biteAngleThreshold degrees of the target, held for targetInSightTimeTarget seconds.
	/// </summary>
	void SearchForCurrentTarget()
	{
		TanknarokProfiler.BeginSample("SearchForCurrentTarget() - krokogatorsample");
		try
		{
			Vector3 difference = chaseTarget.position - transform.position;
			float distance = difference.magnitude;
			bool targetLost = false;
			if (distance > chaseRadius)
			{
				targetLost = true;
			}
			else
			{
				ray = new Ray(transform.position, difference);

				if (Physics.Raycast(ray, out hit, distance, (int)attackLayerMask.Variable))
				{
					// Compares the hit collider's own transform, so a collider on a child of the
					// target counts as a blocker.
					if (hit.collider.transform != chaseTarget)
					{
						targetLost = true;
					}
					else
					{
						targetLastSeen = chaseTarget.position;
						float angle = Vector3.Angle(rbody.velocity, chaseTarget.position - rbody.position);

						Debug.DrawRay(rbody.position, torso.transform.forward, Color.green);
						Debug.DrawRay(rbody.position, chaseTarget.position - rbody.position, Color.red);

						if (allowBite && doLeaps && krokogatorState == KrokogatorState.CHASING && distance < biteReachRadius && angle < biteAngleThreshold)
						{
							targetInSightTime = Mathf.Min(targetInSightTime + Time.deltaTime, targetInSightTimeTarget);
							if (targetInSightTime == targetInSightTimeTarget)
							{
								ChangeKrokogatorState(KrokogatorState.LEAP);
							}
						}
						else
						{
							targetInSightTime = 0;
						}
					}
				}
			}

			if (targetLost)
			{
				ChangeKrokogatorState(KrokogatorState.TARGETLOST);
			}
		}
		catch (MissingReferenceException)
		{
			chaseTarget = null;
			ChangeKrokogatorState(KrokogatorState.TARGETLOST);
		}
		TanknarokProfiler.EndSample();
	}

	/// <summary>
	/// Picks the nearest collider within attackRadius whose line-of-sight ray reaches it first.
	/// Farther candidates are skipped before any ray is cast. With no candidate, the wander point
	/// stays the chase target and the state does not change.
	/// </summary>
	void SearchForNewTarget()
	{
		TanknarokProfiler.BeginSample("SearchForNewTarget() - krokogatorsample");
		var hits = Physics.OverlapSphere(transform.position, attackRadius,(int)targetSearchLayerMask.Variable);
		Transform t = null;
		float minDist = float.PositiveInfinity;
		foreach (var target in hits)
		{
			var difference = target.transform.position - transform.position;
			float distance = difference.magnitude;
			if (distance < minDist)
			{
				if (Physics.Raycast(new Ray(transform.position, difference), out hit, distance, (int)attackLayerMask.Variable))
				{
					if (hit.collider == target)
					{
						minDist = distance;
						t = target.transform;
					}
				}
			}
		}
		chaseTarget = t != null ? t : searchTempTarget;
		if (t != null)
		{
			ChangeKrokogatorState(KrokogatorState.CHASING);
		}
		TanknarokProfiler.EndSample();
	}

	void TryBite()
	{
		if (!allowBite)
		{
			return;
		}
		TanknarokProfiler.BeginSample("TryBite() - krokogatorsample");

		// The ray reaches at least 0.8 (0.3 plus 0.5), longer when fast. For example, speed 30 at
		// a 0.02 step gives 0.6 + 0.5 = 1.1.
		float rayLength = Mathf.Max(latchOffset + 0.5f, rbody.velocity.magnitude * Time.fixedDeltaTime + 0.5f);
		bool hit = Physics.Raycast(transform.position, transform.forward, out this.hit, rayLength, (int)attackLayerMask.Variable);
		if (hit && this.hit.collider != null)
		{
			if (this.hit.collider.gameObject.layer == playerLayer)
			{
				ChangeKrokogatorState(KrokogatorState.BITING_TARGET);
				biteTargetTank = this.hit.collider.GetComponent<TankBehaviour>();
				chaseTarget = biteTargetTank.TankHull;
				bitePositionOffset = this.hit.point - chaseTarget.position;
				// Stored in the hull's local space, so the latch point turns with the hull while
				// biting.
				bitePositionOffset = chaseTarget.InverseTransformDirection(bitePositionOffset);
			}
			else
			{
				// Non-player hits only matter mid-leap. The body is placed 0.7 units back along
				// its travel from the hit point, stopped, and stunned.
				if (krokogatorState == KrokogatorState.LEAP)
				{
					var rayPointOffset = -rbody.velocity.normalized * 0.7f;
					var p1 = this.hit.point + rayPointOffset;

					rbody.position = p1;
					rbody.velocity = Vector3.zero;

					stunImpactPointTrans.position = this.hit.point;
					if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
					{
						Debug.Log("Stun the krokogator during bite");
					}
					ChangeKrokogatorState(KrokogatorState.STUNNED);
				}
			}
		}
		TanknarokProfiler.EndSample();
	}

	/// <summary>
	/// Keeps the body latched: locationOffset is the bite point in world space, and
	/// targetPositionOffset pushes latchOffset further out horizontally. For example, offset
	/// (0,0,1) with latchOffset 0.3 puts the body at the hull plus (0,0.23,1.3), facing -z. Damage
	/// fires every damageFrequency seconds. The bite ends when the hull goes inactive or
	/// biteDuration is reached.
	/// </summary>
	void BitingTarget()
	{
		try
		{
			timer = Mathf.Min(timer + Time.fixedDeltaTime, biteDuration);

			Vector3 locationOffset = chaseTarget.rotation * bitePositionOffset;
			Vector3 targetPositionOffset = locationOffset.normalized * latchOffset;
			targetPositionOffset.y = 0;

			currentJumpPosition.y = chaseTarget.position.y;
			jumpTransform.localPosition = currentJumpPosition;

			rbody.MovePosition(chaseTarget.position + Vector3.up * 0.23f + locationOffset + targetPositionOffset);
			rbody.rotation = Quaternion.LookRotation(-targetPositionOffset);

			head.HeadLookAt(-locationOffset);

			damageTimer += Time.fixedDeltaTime;
			if (damageTimer >= damageFrequency && biteTargetTank != null)
			{
				if (biteTargetTank.IsVulnerable())
				{
					var shotDidDamage = biteTargetTank.Damage(new Damage(damage, owner, ShotInfo.weaponID, Damage.DamageType.HITPOINT, Vector3.zero));
					ImpactData.SingleData impact = new ImpactData.SingleData(owner, biteTargetTank.tag, shotDidDamage, damage);
					ShotInfo.impactData.Add(impact);
					// The egg's ShotInfo was reported when the creature hatched, so a deadly bite counts
					// as the egg weapon's kill here.
					if (shotDidDamage)
						Tanknarok.Stats.Stats_Weapon.RegisterKill(ShotInfo, impact);
				}
				// Subtracting keeps any overshoot, so hits stay on the damageFrequency schedule.
				damageTimer -= damageFrequency;
			}
			if (!chaseTarget.gameObject.activeInHierarchy || timer == biteDuration)
			{
				FinishBite();
			}
		}
		catch (MissingReferenceException)
		{
			chaseTarget = null;
			FinishBite();
			ChangeKrokogatorState(KrokogatorState.TARGETLOST);
		}
	}

	/// <summary>
	/// MoveBody keeps moving the body while the speed multiplier eases to 0, which was set on
	/// entry.
	/// </summary>
	void Stunned()
	{
		MoveBody();
		head.Stunned();
		timer = Mathf.Min(timer + Time.fixedDeltaTime, stunnedDuration);
		if (timer == stunnedDuration)
		{
			ChangeKrokogatorState(KrokogatorState.SEARCHING);
		}
	}

	/// <summary>
	/// The height difference is replaced by a constant 0.4. This affects the distance used for jaw
	/// anticipation and the leap end point; RotateBody uses only x and z.
	/// </summary>
	void CalculateTargetDirection()
	{
		targetDirection = chaseTarget.position - rbody.position;
		targetDirection.y = 0.4f;
	}

	void MoveTowardsLastSeenPosition()
	{
		MoveLegs();
		// Jaw opening grows as distance nears biteReachRadius. With a radius of 2: distance 3.2
		// gives 0, 2.6 gives 0.5, and 2 or less gives fully open.
		float normDistance = Mathf.Clamp01((targetDirection.magnitude - biteReachRadius) / (biteReachRadius * 0.6f));
		head.AnticipateBite(1 - normDistance);

		CalculateCurrentDirection();
		MoveBody();
		head.HeadLookAt(targetDirection);
		torso.Rotate(targetDirection);
		RotateBody();
	}

	/// <summary>
	/// During LEAP the facing is fixed at leap start, so head, torso and body rotation are skipped
	/// and only the jaw follows leap progress.
	/// </summary>
	void ChaseTarget(bool anticipateJaw = true)
	{
		TanknarokProfiler.BeginSample("ChaseTarget() - krokogatorsample");
		if (chaseTarget == null)
		{
			return;
		}
		CalculateTargetDirection();
		MoveLegs();

		if (krokogatorState == KrokogatorState.LEAP)
		{
			head.TryBite(timer / leapDuration);
		}
		else if (anticipateJaw)
		{
			float normDistance = Mathf.Clamp01((targetDirection.magnitude - biteReachRadius) / (biteReachRadius * 0.6f));
			head.AnticipateBite(1 - normDistance);
		}
		else
		{
			head.AnticipateBite(0);
		}

		CalculateCurrentDirection();
		MoveBody();
		if (krokogatorState != KrokogatorState.LEAP)
		{
			head.HeadLookAt(targetDirection);
			torso.Rotate(targetDirection);
			RotateBody();
		}
		TanknarokProfiler.EndSample();
	}

	/// <summary>
	/// The only exit action is for STUNNED. Entry actions run even when newState equals the current
	/// state.
	/// </summary>
	void ChangeKrokogatorState(KrokogatorState newState)
	{
		switch (krokogatorState)
		{
			case KrokogatorState.STUNNED:
				stunnedParticles.Stop();
				break;
		}

		krokogatorState = newState;

		switch (krokogatorState)
		{
			case KrokogatorState.IDLE:
				legsAudioSource.Stop();
				chaseTarget = null;
				targetBaseSpeedMultiplier = 0;
				break;
			case KrokogatorState.SEARCHING:
				legsAudioSource.Stop();
				targetBaseSpeedMultiplier = maxBaseSpeedMultiplier / 2;
				break;
			case KrokogatorState.CHASING:
				legsAudioSource.Play();
				targetBaseSpeedMultiplier = maxBaseSpeedMultiplier;
				ResetAllowBite();
				break;
			case KrokogatorState.LEAP:
				PlayAudio(leapSnd);
				timer = 0;
				targetInSightTime = 0;
				currentLeapLerp = 0;
				// Zeroed so the body accelerates from rest when the leap turns back into a chase.
				currentBaseSpeedMultiplier = 0;
				leapStartingPoint     = rbody.position;
				// The end point lies leapDistance along the target direction, which includes the
				// 0.4 y part.
				leapEndPoint          = rbody.position + targetDirection.normalized * leapDistance;
				head.HeadLookAt(targetDirection);
				torso.Rotate(targetDirection);
				RotateBody(true);
				leapStartPointTrans.position = leapStartingPoint;
				leapEndPointTrans.position = leapEndPoint;
				break;
			case KrokogatorState.BITING_TARGET:
				legsAudioSource.Stop();
				PlayAudio(bitingSnd);
				damageFrequency = biteDuration / damageCountDuringDuration;
				// Starting at the full interval makes the first damage land on the first
				// BitingTarget step.
				damageTimer = damageFrequency;
				targetBaseSpeedMultiplier = 0;
				timer = 0;
				head.Bite();
				break;
			case KrokogatorState.STUNNED:
				legsAudioSource.Stop();
				PlayAudio(stunnedSnd);

				targetBaseSpeedMultiplier = 0;
				timer = 0;
				chaseTarget = null;
				head.Closed();
				stunnedParticles.Play();
				break;
			case KrokogatorState.TARGETLOST:
				legsAudioSource.Stop();
				chaseTarget = null;
				break;
			case KrokogatorState.RECOVER_FROM_BITE:
				legsAudioSource.Stop();
				chaseTarget = null;
				currentBaseSpeedMultiplier = 0;
				// Movement resumes along the current facing instead of the pre-bite direction.
				currentDirection = transform.forward;
				timer = 0;
				ResetAllowBite();
				jumpTransform.localPosition = Vector3.zero;
				break;
		}
	}

	void ResetAllowBite()
	{
		allowBite = false;
		biteTimer = 0;
	}

	void StandStill()
	{
		rbody.velocity = Vector3.zero;
		rbody.angularVelocity = Vector3.zero;
	}

	void MoveLegs()
	{
		foreach (KrokogatorLegStepper leg in legs)
		{
			leg.Move();
		}
	}

	void CalculateCurrentDirection()
	{
		// Turns the travel direction gradually. For example, with angularSpeed 10 and a 0.02 step
		// it closes 20% of the gap per step.
		currentDirection = Vector3.Lerp(currentDirection, targetDirection, Time.fixedDeltaTime * angularSpeed);
	}

	/// <summary>
	/// Speed is primaryMoveSpeed plus secondaryMoveSpeed times a curve of Perlin noise over time.
	/// Outside LEAP the velocity moves toward the desired one by fixedDeltaTime times velocityLerp,
	/// is then scaled by the speed multiplier, and gravity is added. During LEAP the body is placed
	/// along the leap line. The returned predicted position is not used by callers here.
	/// </summary>
	Vector3 MoveBody()
	{
		TanknarokProfiler.BeginSample("MoveBody() - krokogatorsample");
		Vector3 bodyPosition = rbody.position;
		float perlin = Mathf.PerlinNoise(Time.time, Time.time);
		var evaluatedCurve = secondarySpeedCurve.Variable.Evaluate(perlin);
		float tempMoveSpeed = secondaryMoveSpeed * evaluatedCurve;
		if (krokogatorState == KrokogatorState.LEAP)
		{
			rbody.MovePosition(Vector3.Lerp(leapStartingPoint, leapEndPoint, currentLeapLerp));
		}
		else
		{
			rbody.velocity = Vector3.Lerp(rbody.velocity, currentDirection.normalized * (primaryMoveSpeed + tempMoveSpeed), Time.fixedDeltaTime * velocityLerp) * currentBaseSpeedMultiplier + gravityVel;
		}
		TanknarokProfiler.EndSample();
		return bodyPosition + rbody.velocity * Time.fixedDeltaTime;
	}

	void RotateBody(bool instant = false)
	{
		TanknarokProfiler.BeginSample("RotateBody() - krokogatorsample");
		if (instant)
		{
			currentDirection = targetDirection;
		}
		// Atan2 measures from +x anticlockwise, while Unity yaw measures from +z clockwise, so yaw
		// is 90 minus the angle. For example, direction (0,0,1) gives 90 and yaw 0.
		targetRotationAngle = Mathf.Atan2(currentDirection.z, currentDirection.x) * Mathf.Rad2Deg;
		if (!instant)
		{
			currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, -targetRotationAngle + 90, Time.fixedDeltaTime * angularSpeed);
		}
		else
		{
			currentRotationAngle = -targetRotationAngle + 90;
		}
		rbody.rotation = Quaternion.Euler(0, currentRotationAngle, 0);
		TanknarokProfiler.EndSample();
	}

	/// <summary>
	/// Red shows the search radius and yellow the bite reach; the chase radius is drawn only while
	/// chasing.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, attackRadius);
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, biteReachRadius);
		if (krokogatorState == KrokogatorState.CHASING)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position, chaseRadius);
		}
	}
}
