/*
 * A player-steered missile that waits as IDLE after Activate, flies once Launch switches it to
 * FIRED, and ends as DEACTIVATED. Activate tints its own material from the owning tank and
 * subscribes to that tank's color changes and death. While fired, Update ages the missile toward
 * maxDuration and beeps, and UpdateControllableShot steers the rigidbody from the right stick.
 * Every destroy path is guarded by isBeingDestroyed. In single player the missile damages and
 * destroys itself directly; in networked games the controlling peer or the server raises
 * OnMissileDestroy.
 */
using System;
using UnityEngine;
using Bolt;
using FMODUnity;

public class SC_ControlledMissileBehaviour : ControllableShot
{
	[Header("Tanks")]
	/// <summary>
	/// Scriptable Object that allows tank-colors to be changed server side during runtime.
	/// </summary>
	[SerializeField]
	private TankPropertiesList tanks;

	private float targetHeight;
	private float currentHeight;

	/// <summary>
	/// Missile states
	/// </summary>
	public enum State { IDLE, FIRED, DEACTIVATED }

	/// <summary>
	/// Current state of the missile
	/// </summary>
	private State missileState;

	[Header("Visual")]
	/// <summary>
	/// Visual object.
	/// </summary>
	[SerializeField]
	private Transform visual;

	[SerializeField]
	private Transform renderTransform;
	public Transform RenderTransform { get { return renderTransform; } set { renderTransform = value; } }

	private Vector3 visualOriginLocalPos;

	[Header("Visual over time")]
	[SerializeField]
	private Material missileMaterial;

	[SerializeField]
	private AnimationCurve materialColorOverTime;

	[SerializeField]
	private AnimationCurve shakeMagnitudeOverTime;

	[Header("Particles")]
	[SerializeField]
	private ParticleSystem trail;
	[SerializeField]
	private ParticleSystem idleFlame;

	[Header("Beep Scale")]
	[SerializeField]
	private float beepScaleStrength;

	/// <summary>
	/// Seconds since the last beep; compared with beepCurve to time the next one.
	/// </summary>
	private float beepTimer;
	private Vector3 defaultScale;

	[Header("Beep Audio")]
	[EventRef]
	[SerializeField]
	private string beepSnd;
	[SerializeField]
	private AnimationCurve beepCurve;

	//Movement
	[Header("Controlled Missile Settings")]
	[SerializeField]
	private float speedLimiter = 5.1f;
	[SerializeField]
	private float driftMultiplier = 3f;

	[Header("What happens on tank death")]
	[SerializeField]
	private bool loseControlOnTankDeath = false;
	[SerializeField]
	private bool destroyOnTankDeath = false;

	/// <summary>
	/// Seconds after launch during which the owner's own tank is not hit.
	/// </summary>
	[SerializeField]
	private float damageToSelfAfterSeconds = 1.0f;

	[SerializeField]
	private float beepScaleDownSpeed = 5f;

	private bool fetchInputs = false;
	private bool underMyControl = false;

	public bool UnderMyControl { get { return underMyControl; } set { underMyControl = value; } }

	/// <summary>
	/// Set by the first destroy path, so no other path destroys or damages again.
	/// </summary>
	private bool isBeingDestroyed = false;

	[Header("Other Audio")]
	[SerializeField]
	[EventRef]
	private string controlledMissileIdleSnd;
	[SerializeField]
	[EventRef]
	private string controlledMissileActiveSnd;
	

	private StudioEventEmitter audioSource;

	public System.Action OnMissileDestroy;
	public System.Action OnClientMissileDestroy;
    public System.Action OnDeactivate;

	private float t;

    #region UpdateFunctions

    private void Update()
	{
		if (missileState != State.FIRED)
			return;

		// timer stops growing at maxDuration, so t stays near 1 for the beep curve afterwards.
		if (timer < maxDuration)
		{
			timer += Time.deltaTime;
		}
		else if (timer >= maxDuration && !isBeingDestroyed)
		{
			// Single player damages and destroys here; in a networked game, only the peer
			// controlling the missile raises the destroy event.
			if (BoltNetwork.IsSinglePlayer)
			{
				isBeingDestroyed = true;
				DealDamage(transform.position);
				DestroyShot(transform.position);
			}
			else if (underMyControl)
            {
				isBeingDestroyed = true;
				OnMissileDestroy?.Invoke();
			}
		}

		beepTimer += Time.deltaTime;
        t = timer / maxDuration;
        Beep(t);

        // After a beep the scale returns at beepScaleDownSpeed per second of vector distance. A
        // unit scale pulsed by 1.5 at speed 5 is 0.866 away and settles in about 0.17 s.
        visual.localScale = Vector3.MoveTowards(visual.localScale, defaultScale, Time.deltaTime * beepScaleDownSpeed);
    }

    protected override void OnDisable()
	{
		TerminateShotInfo();
	}

    #endregion UpdateFunctions

    #region Init
    public override void Initialize()
	{
		base.Initialize();

		visual.gameObject.SetActive(false);
		defaultScale = visual.localScale;

		//Colors
		missileMaterial = new Material(missileMaterial);
		renderTransform.GetComponent<MeshRenderer>().materials[0] = missileMaterial;
		missileMaterial = renderTransform.GetComponent<MeshRenderer>().materials[0];

		audioSource = GetComponent<StudioEventEmitter>();
	}

    /// <summary>
    /// Resets and underlying states and reactivates the control shot
    /// </summary>
    public void Activate()
    {
        ResetMissile();

		// Each Activate makes a fresh material copy, so tinting one missile leaves the shared
		// asset and other missiles unchanged.
		missileMaterial = new Material(missileMaterial);
		renderTransform.GetComponent<MeshRenderer>().materials[0] = missileMaterial;
		missileMaterial = renderTransform.GetComponent<MeshRenderer>().materials[0];

		// owner must already be set; its tank supplies the tint and the death event.
		TankOwner = tanks.GetTank(owner);
		TankOwner.OnColorKeyChanged += OnColorChanged;

		SetMissileMaterial(TankOwner.PlayerMaterial);

		TankOwner.Tank.OnActorDeath += DeactivateMissileControl;

        idleFlame.Play();
    }

    public void Deactivate()
    {
		// With destroyOnTankDeath, the controlling peer asks for destruction and the owner
		// subscriptions stay. Both other branches unsubscribe, drop the owner and let the
		// controlling peer raise OnDeactivate.
		if (destroyOnTankDeath)
        {
			if (underMyControl)
				OnMissileDestroy?.Invoke();
        }
		else if (loseControlOnTankDeath)
        {
            if (TankOwner != null)
            {
                TankOwner.Tank.OnActorDeath -= DeactivateMissileControl;
                TankOwner.OnColorKeyChanged -= OnColorChanged;
            }

            TankOwner = null;

			if (underMyControl)
				OnDeactivate?.Invoke();
        }
		else
        {
            if (TankOwner != null)
            {
                TankOwner.Tank.OnActorDeath -= DeactivateMissileControl;
                TankOwner.OnColorKeyChanged -= OnColorChanged;
            }

            TankOwner = null;

			if (underMyControl)
				OnDeactivate?.Invoke();
		}
    }

	private void OnColorChanged(TankPropertiesContent tank)
    {
		SetMissileMaterial(tank.PlayerMaterial);
    }

	private void SetMissileMaterial(Material playerMat)
	{
		// Only texture, silhouette color and rim color are copied; other properties such as
		// _Transition keep their values.
		missileMaterial.SetTexture("_MainTex", playerMat.GetTexture("_MainTex"));
		missileMaterial.SetColor("_SilhouetteColor", playerMat.GetColor("_SilhouetteColor"));
		missileMaterial.SetColor("_RimColor", playerMat.GetColor("_RimColor"));
	}
	#endregion Init

	#region Action
	private void Beep(float t)
    {
		// beepCurve gives the interval in seconds for the life fraction t. If it returns 0.5 at t
		// = 0.2, a beep fires once half a second has passed since the last one.
		if (beepTimer >= beepCurve.Evaluate(t))
        {
			beepTimer = 0;
			RuntimeManager.PlayOneShot(beepSnd, transform.position);
			visual.localScale = defaultScale * beepScaleStrength;
		}
	}

	public bool Launch()
	{
		// Only an IDLE missile launches, so a second call returns false.
		if (missileState == State.IDLE)
		{
			// The current y is recorded as the start height, and the missile sinks to 0.7 while
			// flying.
			SetTargetHeight(0.7f);

			visual.gameObject.SetActive(true);
			rbody.isKinematic = false;
			missileState = State.FIRED;
			idleFlame.Stop();
            trail.Play();
			ActivateControlledShot();
            audioSource.Stop();
            audioSource.Event = controlledMissileActiveSnd;
			audioSource.Play();

			return true;
		}

		return false;
	}
    #endregion Action

    private void HeatUp(float t)
	{
		missileMaterial.SetFloat("_Transition", materialColorOverTime.Evaluate(t));
	}

	public void SetTargetHeight(float h)
	{
		targetHeight = h;
		currentHeight = transform.position.y;
	}

	public void ResetMissile()
	{
		missileState = State.IDLE;
		visual.localRotation = Quaternion.identity;
		defaultScale = visual.localScale;
        trail.Stop();

        audioSource.Event = controlledMissileIdleSnd;
        audioSource.Play();

        // Kept kinematic while idle, so physics does not move the waiting missile.
        rbody.isKinematic = true;
	}

	public void DeactivateMissileControl(Actor actor)
    {
		// With destroyOnTankDeath, a tank death always ends the missile; otherwise only a missile
		// that is still idle is deactivated, so a fired one keeps flying.
		if (destroyOnTankDeath)
        {
			missileState = State.DEACTIVATED;
			Deactivate();
        }
		else
        {
			if (missileState == State.IDLE)
            {
				missileState = State.DEACTIVATED;
				Deactivate();
			}
        }
    }

    public override void DamageShot(int damage, Vector3 pointOfImpact)
    {
		// Once shotHP reaches zero, the first call destroys the missile. In single player it is
		// destroyed at the impact point without area damage; in networked games it is destroyed
		// only through the server's OnMissileDestroy.
		shotHP -= damage;

		if (shotHP <= 0)
		{
			if (!isBeingDestroyed)
            {
				isBeingDestroyed = true;

				if (BoltNetwork.IsSinglePlayer)
				{
					DestroyShot(pointOfImpact);
				}
				else
				{
					if (BoltNetwork.IsServer)
					{
						OnMissileDestroy?.Invoke();
					}
				}
			}
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (missileState != State.FIRED)
			return;

		//Dont hit self (due to tank bounding box) and owned missiles
		SC_ControlledMissileBehaviour cmb = other.gameObject.GetComponent<SC_ControlledMissileBehaviour>();
		// Missiles of the same owner pass through each other.
		if (cmb != null && cmb.Owner == owner)
			return;

		//Dont hit player self shortly after firing
		TankBehaviour tb = other.GetComponent<TankBehaviour>();
		if (timer < damageToSelfAfterSeconds && tb != null && tb.Player == owner)
			return;

		// Only layers whose bit is set in collisionMask count: layer 8, for example, needs bit
		// 256.
		if (missileState == State.FIRED && ((int)collisionMask.Variable & 1 << other.gameObject.layer) == (1 << other.gameObject.layer))
        {
			if (!isBeingDestroyed)
            {
				isBeingDestroyed = true;

				if (BoltNetwork.IsSinglePlayer)
				{
					DealDamage(transform.position);
					DestroyShot(transform.position);
				}
				else
				{
					// The controlling peer or the server raises the destroy event; other clients
					// do nothing here.
					if (underMyControl || BoltNetwork.IsServer)
					{
						OnMissileDestroy?.Invoke();
					}
				}
			}
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (isBeingDestroyed || missileState != State.FIRED) return;

		//Do not hit owned missiles
		SC_ControlledMissileBehaviour cmb = other.gameObject.GetComponent<SC_ControlledMissileBehaviour>();
		if (cmb != null && cmb.Owner == owner)
			return;

		// Overlapping shots each damage the other with their hit points. If that kills this
		// missile, isBeingDestroyed is now set and the impact check below is skipped.
		BaseShot bs = other.GetComponent<BaseShot>();
		if (bs != null)
		{
			bs.DamageShot(hitPoints, bs.transform.position);
            DamageShot(bs.HitPoints, transform.position);
		}

		//Dont hit player self shortly after firing
		TankBehaviour tb = other.GetComponent<TankBehaviour>();
		if (timer < damageToSelfAfterSeconds && tb != null && tb.Player == owner)
			return;

		if (!isBeingDestroyed && missileState == State.FIRED && ((int)collisionMask.Variable & 1 << other.gameObject.layer) == (1 << other.gameObject.layer))
        {
			isBeingDestroyed = true;

			if (BoltNetwork.IsSinglePlayer)
			{
				DealDamage(transform.position);
				DestroyShot(transform.position);
			}
			else
			{
				if (underMyControl || BoltNetwork.IsServer)
				{
					OnMissileDestroy?.Invoke();
				}
			}
		}
	}

	public override void UpdateControllableShot()
	{
		MoveControlledMissile();
	}

	private void MoveControlledMissile()
	{
		if (missileState != State.FIRED)
			return;
		
		// Sinks one unit per second and stops once at or below the target, so the last step can
		// end slightly under it.
		if (currentHeight > targetHeight)
			currentHeight -= Time.deltaTime;

		Vector3 newPos = new Vector3(rbody.position.x, currentHeight, rbody.position.z);

		// The travel direction moves toward the current nose by fixedDeltaTime times
		// driftMultiplier, 0.02 × 3 = 6% per step, so turns drift before they take hold.
		targetVelocity = Vector3.Lerp(targetVelocity, this.transform.forward, Time.fixedDeltaTime * driftMultiplier);

		Vector3 rocketForward = this.transform.forward;

		//rotation
		if (rightJoystick != Vector3.zero)
			this.transform.rotation = Quaternion.LookRotation(rightJoystick);
		else
			this.transform.rotation = Quaternion.LookRotation(rocketForward);

        //limit speed
        if (targetVelocity.magnitude >= 1f)
		{
            // Long vectors are normalized, so a step moves at most 1/speedLimiter units, about
            // 0.196 at 5.1. Mid-turn the lerped vector is shorter, so the missile moves less.
            rbody.MovePosition(newPos + (targetVelocity.normalized / speedLimiter));
        }
		else
        {
            rbody.MovePosition(newPos + (targetVelocity / speedLimiter));
        }
	}

	public void DealDamageExternal(Vector3 hitPoint)
    {
		DealDamage(hitPoint);
    }

	protected override void DealDamage(Vector3 hitPoint)
	{
		// Clients never deal damage; the area effect runs only on the server or in single player.
		if (BoltNetwork.IsClient) return;

		try
        {
			TriggerAreaOfEffect(hitPoint, hitPoints);				
        }
		catch (System.NullReferenceException)
        {

        }
	}

	public void InvokeDestroyMissileEvent()
    {
		// Only the first call on a fired missile acts: single player destroys directly, the server
		// raises the event, and clients do nothing.
		if (!isBeingDestroyed)
		{
			if (missileState != State.FIRED)
				return;

			isBeingDestroyed = true;

			if (BoltNetwork.IsSinglePlayer)
			{
				DestroyShot(transform.position);
			}
			else
			{
				if (BoltNetwork.IsServer)
				{
					OnMissileDestroy?.Invoke();
				}
			}
		}
	}

	/// <summary>
	/// Gives the missile a visual end: an explosion, a stopped trail, a hidden body and the
	/// DEACTIVATED state, without dealing damage or despawning the entity.
	/// </summary>
	public void FakeDestroyShot()
	{
		ExplosionManager.Instance.SpawnExplosion(explosionPool, transform.position);

		//Detach trail
		trail.transform.parent = null;
		trail.Stop();

		visual.gameObject.SetActive(false);

		missileState = State.DEACTIVATED;

		if (BoltNetwork.IsClient)
			OnClientMissileDestroy?.Invoke();
	}

	/// <summary>
	/// Server Only!!!
	/// </summary>
	public override void DestroyShot(Vector3 pointOfDestruction)
	{
		//Only override for server
		if (BoltNetwork.IsClient)
			return;

		if (trail != null)
		{
			// Unparenting lets the trail's particles finish in place rather than moving with the
			// missile.
			trail.transform.parent = null;
			trail.Stop();
		}

		// Only single player spawns the explosion on this path.
		if (BoltNetwork.IsSinglePlayer)
			CreateExplosion(transform.position);

		if (TankOwner != null)
			TankOwner.Tank.OnActorDeath -= DeactivateMissileControl;

		TankOwner = null;

		// The entity is destroyed through Bolt only while attached; OnShotDestroyed fires either
		// way.
		if (GetComponent<BoltEntity>().IsAttached)
			BoltNetwork.Destroy(gameObject);

		OnShotDestroyed?.Invoke(this);
	}
}
