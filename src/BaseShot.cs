/*
 * Pooled projectile logic. OnEnable resets timer, ricochet multiplier and shot HP, then box-casts
 * along forward to catch anything at the spawn point. Subclasses call RaycastCollision each step
 * to sweep from the last stored position to the current one. CheckCollision sends hits on the
 * interactable layer to that collider, which may ricochet the shot or stop it, and sends all other
 * hits to DealDamage followed by DestroyShot. DealDamage has DamageManager spawn an area of effect
 * and keeps the returned entries in impactData. ControllableShot adds joystick state and transform
 * access, which ControlledMissileController drives from Bolt commands.
 */
using System;
using System.Collections.Generic;
using Bolt;

using UnityEngine;

using static ProtocolTokens;

public class BaseShot : MonoBehaviour {

    [Header("Shot Settings")]
    [SerializeField] protected int hitPoints = 1;
    [SerializeField] protected int maxShotHP = 1;
    [SerializeField] protected float speed = 2f;
    /// <summary>
    /// Reset to maxShotHP on every enable and lowered by DamageShot.
    /// </summary>
    protected int shotHP;
    [SerializeField] private bool dealDamageToAttacker;

    protected Players owner = Players.NONE;
    private string ownerAsString;

    [Header("Collision")]
    [SerializeField] private bool collideWithProjectiles;
    [SerializeField] public LayermaskVariable collisionMask;
    /// <summary>
    /// The collision mask without the projectile layer, used only by the spawn-time cast so a new
    /// shot is not stopped by other projectiles there.
    /// </summary>
    private LayerMask onShotCollisionMask;

    [Header("Explosion")]
    [SerializeField] protected float impactRadius = 1f;
    [SerializeField] protected float maxDuration = 8f;

    protected Rigidbody rbody;
    [SerializeField] protected ObjectPool explosionPool;
    protected bool initialized;
    protected float timer;
    protected Vector3 originPosition;

    [SerializeField] private bool allowRicochet;
    private bool ricochet;
    private float ricochetMultiplier = 1f;
    /// <summary>
    /// When true, the spawn cast starts one unit behind the shot along its forward axis.
    /// </summary>
    private bool raycastBackwardsOnStart = true;
    /// <summary>
    /// Set by the Owner setter from whether the owner is a local player or NPC tank; read by
    /// DealDamage in client-authoritative games.
    /// </summary>
    private bool isLocalShot;

    public ShotInfo shotInfo;
    [HideInInspector] public ImpactData impactData = new ImpactData();
    private List<ImpactData.SingleData> newImpactData = new List<ImpactData.SingleData>();

    private bool hasExplosionPool;

    public System.Action<BaseShot> OnShotDestroyed;
    public System.Action<Vector3, Vector3, Players> OnShotExplode;

    /// <summary>
    /// DealDamage skips non-local shots only when this is CLIENT_AUTHORATIVE.
    /// </summary>
    protected NetworkProjectileDamage networkProjectileDamageStyle = NetworkProjectileDamage.SERVER_AUTHORATIVE;

    private Vector3 direction;
    private Vector3 rayOrigin;
    protected bool fixedUpdate;
    /// <summary>
    /// Start point of each collision sweep. StorePosition moves it to the rigidbody after every
    /// sweep, and SetPosition moves it with a teleport so the next sweep does not span the jump.
    /// </summary>
    private Vector3 lastProjectilePosition;

    protected Vector3 vector_zero = Vector3.zero;
    protected Vector3 vector_one = Vector3.one;
    protected Vector3 vector_forward = Vector3.forward;
    protected Vector3 vector_up = Vector3.up;
    protected Vector3 gravity = Physics.gravity;

    public Vector3 InitialVelocity {
        get {
            return transform.forward * speed;
        }
    }

    public float Speed {
        get {
            return speed;
        }
    }

    public int HitPoints {
        get {
            return hitPoints;
        }
    }

    public float ImpactRadius {
        get {
            return impactRadius;
        }
    }

    public float MaxDuration {
        get {
            return maxDuration;
        }
        set {
            maxDuration = value;
        }
    }

    public bool NetworkDummy {
        get;
        set;
    }

    /// <summary>
    /// Called on demand from OnEnable and SetVelocity, so a shot works whichever of the two runs
    /// first.
    /// </summary>
    public virtual void Initialize() {
        rbody = gameObject.GetComponent<Rigidbody>();
        timer = 0f;
        if (collisionMask != null) {
            // Clears the projectile layer's bit; for example, with projectile layer 9, bit value
            // 512 is removed and every other layer stays.
            onShotCollisionMask = collisionMask.Variable & ~(1 << TagsAndLayersUtil.projectileLayer);
        }
        hasExplosionPool = explosionPool != null;
        initialized = true;
    }

    protected virtual void OnEnable() {
        if (!initialized) {
            Initialize();
        }
        timer = 0f;
        ricochetMultiplier = 1f;
        shotHP = maxShotHP;
        // Kept as the launch point and passed to OnShotExplode listeners.
        originPosition = transform.position;
        StorePosition();
        if (rbody != null) {
            // With the backward origin, a length of 2 covers roughly one unit behind to one unit
            // ahead of the spawn position.
            RaycastCollisionOnShot(2f);
        }
    }

    protected void StorePosition() {
        if (rbody != null) {
            lastProjectilePosition = rbody.position;
        }
    }

    public void SetPosition(Vector3 position) {
        transform.position = position;
        lastProjectilePosition = position;
    }

    public Players Owner {
        get {
            return owner;
        }
        set {
            owner = value;
            ownerAsString = owner.ToString();
            if (owner != Players.NONE) {
                gameObject.tag = ownerAsString;
            }
            isLocalShot = TankPropertiesList.IsPlayerOrNpcLocalTank(value);
        }
    }

    public virtual void SetShotInfo(ShotInfo info) {
        shotInfo = info;
        impactData.Clear();
    }

    public void ToggleRaycastBackwards(bool value) {
        raycastBackwardsOnStart = value;
    }

    public virtual void SetVelocity(Vector3 velocity) {
        if (!initialized) {
            Initialize();
        }
        rbody.velocity = velocity;
        transform.LookAt(transform.position + velocity);
    }

    protected virtual RaycastHit Boxcast(Vector3 origin, float boxWidth, Vector3 direction, float length, LayerMask layerMask) {
        RaycastHit hit;
        // Half extents of vector_one * boxWidth, so a width of 0.1 sweeps a 0.2-unit cube. When
        // nothing is hit, the returned hit has a null collider, which CheckCollision ignores.
        Physics.BoxCast(origin, vector_one * boxWidth, direction, out hit, transform.rotation, length, layerMask);
        return hit;
    }

    protected virtual RaycastHit Raycast(Vector3 origin, Vector3 direction, float length, LayerMask layerMask) {
        Ray ray = new Ray(origin, direction.normalized);
        RaycastHit hit;
        Physics.Raycast(ray, out hit, length, layerMask);
        UnityEngine.Debug.DrawRay(ray.origin, ray.direction * length, Color.red);
        return hit;
    }

    protected virtual RaycastHit LineCast(Vector3 start, Vector3 end, LayerMask layerMask) {
        RaycastHit hit;
        Physics.Linecast(start, end, out hit, layerMask);
        UnityEngine.Debug.DrawLine(start, end, Color.red);
        return hit;
    }

    public void RaycastCollisionOnShot(float length) {
        direction = transform.forward;
        rayOrigin = raycastBackwardsOnStart ? transform.position - direction : transform.position;
        CheckCollision(Boxcast(rayOrigin, 0.1f, direction, length, onShotCollisionMask));
    }

    protected virtual void RaycastCollision(ShotCollisionMethod method = ShotCollisionMethod.LINECAST) {
        // Displacement since the last stored position; its magnitude is the box sweep length, and
        // it is kept for the boxwidth overload.
        direction = rbody.position - lastProjectilePosition;
        if (method == ShotCollisionMethod.BOXCAST) {
            CheckCollision(Boxcast(lastProjectilePosition, 0.1f, direction, direction.magnitude, collisionMask.Variable));
        } else if (method == ShotCollisionMethod.RAYCAST) {
            // Looks one physics step ahead plus 0.3; at speed 20 with a 0.02 s step the ray is 0.7
            // units long.
            CheckCollision(Raycast(transform.position, rbody.velocity, rbody.velocity.magnitude * Time.fixedDeltaTime + 0.3f, collisionMask.Variable));
        } else if (method == ShotCollisionMethod.LINECAST) {
            CheckCollision(LineCast(lastProjectilePosition, transform.position, collisionMask.Variable));
        }
        StorePosition();
    }

    /// <summary>
    /// Takes the sweep direction from the caller; the LINECAST branch ignores it and always uses
    /// last position to current position.
    /// </summary>
    protected virtual void RaycastCollision(Vector3 direction, ShotCollisionMethod method = ShotCollisionMethod.LINECAST) {
        if (method == ShotCollisionMethod.BOXCAST) {
            CheckCollision(Boxcast(lastProjectilePosition, 0.1f, direction, direction.magnitude, collisionMask.Variable));
        } else if (method == ShotCollisionMethod.RAYCAST) {
            CheckCollision(Raycast(transform.position, direction, rbody.velocity.magnitude * Time.fixedDeltaTime + 0.3f, collisionMask.Variable));
        } else if (method == ShotCollisionMethod.LINECAST) {
            CheckCollision(LineCast(lastProjectilePosition, transform.position, collisionMask.Variable));
        }
        StorePosition();
    }

    /// <summary>
    /// Reuses the direction field left by the previous sweep or spawn cast.
    /// </summary>
    protected virtual void RaycastCollision(float boxwidth) {
        CheckCollision(Boxcast(lastProjectilePosition, boxwidth, direction, direction.magnitude, collisionMask.Variable));
        StorePosition();
    }

    protected virtual void CheckCollision(RaycastHit hit) {
        if (hit.collider == null) {
            return;
        }
        if (hit.collider.gameObject == gameObject) {
            return;
        }

        // Interactable colliders stop the shot only if their DestroyShots flag is set; otherwise
        // the shot is only reported to them and keeps flying.
        if (hit.collider.gameObject.layer == TagsAndLayersUtil.interactableColliderLayer) {
            InteractableCollider interactable = hit.collider.GetComponent<InteractableCollider>();
            if (interactable == null) {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT)) {
                    UnityEngine.Debug.LogError("Baseshot: " + hit.collider.gameObject.name + " has no Interactable Collider, but has that layer");
                }
            } else {
                interactable.ExternalTrigger(gameObject, false);
                if (allowRicochet && hit.collider.gameObject.CompareTag("PinballBumper")) {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT)) {
                        UnityEngine.Debug.Log("Base shot ricochet");
                    }
                    Ricochet(hit);
                }
                if (interactable.DestroyShots) {
                    DealDamage(hit.point);
                    DestroyShot(hit.point);
                }
            }
        } else {
            DealDamage(hit.point);
            DestroyShot(hit.point);
        }
    }

    public void TriggerRicochet(float multiplier = 1f) {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT)) {
            UnityEngine.Debug.Log("Trigger ricochet");
        }
        ricochet = allowRicochet;
    }

    /// <summary>
    /// Reflects velocity off the hit normal but keeps the original vertical speed. For velocity
    /// (10,-2,0) against normal (-1,0,0), the result is (-10,-2,0), scaled by ricochetMultiplier,
    /// which OnEnable resets to 1.
    /// </summary>
    private void Ricochet(RaycastHit hit) {
        ricochet = false;
        float verticalVelocity = rbody.velocity.y;
        Vector3 reflected = Vector3.Reflect(rbody.velocity, hit.normal);
        reflected.y = verticalVelocity;
        rbody.velocity = reflected * ricochetMultiplier;
        transform.LookAt(transform.position + rbody.velocity, Vector3.up);
    }

    protected void UpdateLifeTimer() {
        timer += Time.deltaTime;
        if (timer >= maxDuration) {
            DestroyShot(transform.position);
        }
    }

    protected virtual void DealDamage(Vector3 impactPoint) {
        // In a networked client-authoritative game, on server or client alike, only shots whose
        // owner is local deal damage.
        if (InitBolt.Running && !BoltNetwork.IsSinglePlayer && networkProjectileDamageStyle == NetworkProjectileDamage.CLIENT_AUTHORATIVE) {
            if (BoltNetwork.IsServer && !isLocalShot || BoltNetwork.IsClient && !isLocalShot) {
                return;
            }
        }

        // A NullReferenceException from the area of effect or the listeners is swallowed, so the
        // caller still goes on to DestroyShot.
        try {
            TriggerAreaOfEffect(impactPoint, hitPoints);
            // Network dummies raise OnShotExplode only in client-authoritative mode.
            if (!NetworkDummy || networkProjectileDamageStyle == NetworkProjectileDamage.CLIENT_AUTHORATIVE) {
                OnShotExplode?.Invoke(impactPoint, originPosition, owner);
            }
        } catch (NullReferenceException) {
        }
    }

    protected void TriggerAreaOfEffect(Vector3 hitPoint, int finalHitPoints) {
        impactData.Clear();
        // Ownerless shots use the hazard weapon ID; owned shots read it from shotInfo.
        int weaponID = owner == Players.NONE ? Hazard.weaponID : shotInfo.weaponID;
        newImpactData.Clear();
        newImpactData = DamageManager.Instance.SpawnAreaOfEffect(hitPoint, weaponID, finalHitPoints, owner, Damage.DamageType.HITPOINT, dealDamageToAttacker, impactRadius, NetworkDummy, -1);
        CheckImpactDataForKills(newImpactData);
        impactData.AddRange(newImpactData);
    }

    public void CheckImpactDataForKills(List<ImpactData.SingleData> impactDataList) {
    }

    /// <summary>
    /// Destroys the shot at the impact point once damage brings shotHP to zero or below.
    /// </summary>
    public virtual void DamageShot(int damage, Vector3 pointOfImpact) {
        shotHP -= damage;
        if (shotHP <= 0) {
            DestroyShot(pointOfImpact);
        }
    }

    protected virtual void OnDisable() {
        // A nonzero timer means the shot was disabled while live, so it still explodes.
        // ResetBaseShot zeroes the timer before deactivating, so its own SetActive(false) does not
        // run DestroyShot a second time.
        if (timer != 0f) {
            DestroyShot(transform.position);
        }
        TerminateShotInfo();
    }

    protected void ResetRigidbodyVelocity() {
        rbody.velocity = vector_zero;
    }

    protected void TerminateShotInfo() {
    }

    /// <summary>
    /// Listeners are notified first, then the explosion spawns, then the object is reset and
    /// deactivated.
    /// </summary>
    public virtual void DestroyShot(Vector3 pointOfDestruction) {
        CallDestroyShotAction();
        CreateExplosion(pointOfDestruction);
        ResetBaseShot();
    }

    protected void CallDestroyShotAction() {
        OnShotDestroyed?.Invoke(this);
    }

    protected void CreateExplosion(Vector3 pointOfDestruction) {
        if (hasExplosionPool) {
            ExplosionManager.Instance.SpawnExplosion(explosionPool, pointOfDestruction);
        }
    }

    protected void ResetBaseShot() {
        timer = 0f;
        // Moves the shot back to its parent's origin before it is deactivated.
        transform.localPosition = vector_zero;
        gameObject.SetActive(false);
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, impactRadius);
    }
}

/// <summary>
/// A shot steered by two joystick directions, flattened onto the XZ plane and normalized. The
/// target velocity is kept separately so Bolt command results can read and restore it.
/// </summary>
public class ControllableShot : BaseShot {

    protected Vector3 leftJoystick;
    protected Vector3 rightJoystick;
    protected Vector3 targetVelocity = Vector3.zero;

    [Header("Controllable shot - AI Helper")]
    [SerializeField] private bool pathfindingRequiredForAI;
    public System.Action OnControlActive;

    public TankPropertiesContent TankOwner {
        get;
        set;
    }

    public bool PathfindingRequiredForAI {
        get {
            return pathfindingRequiredForAI;
        }
    }

    /// <summary>
    /// Empty in the base; subclasses move the shot from the stored joystick input.
    /// </summary>
    public virtual void UpdateControllableShot() {

    }

    protected void ActivateControlledShot() {
        OnControlActive?.Invoke();
    }

    public void UpdateLeftJoy(Vector3 inputDirection) {
        inputDirection.y = 0;
        leftJoystick = inputDirection.normalized;
    }

    public void UpdateRightJoy(Vector3 inputDirection) {
        inputDirection.y = 0;
        rightJoystick = inputDirection.normalized;
    }

    public void SetTransformation(Vector3 position) {
        rbody.position = position;
    }

    public void SetTransformation(Vector3 position, Quaternion rotation, Vector3 velocity) {
        rbody.position = position;
        transform.rotation = rotation;
        targetVelocity = velocity;
    }

    public void GetTransformation(out Vector3 position) {
        position = rbody.position;
    }

    public void GetTransformation(out Vector3 position, out Quaternion rotation, out Vector3 velocity) {
        position = rbody.position;
        rotation = transform.rotation;
        velocity = targetVelocity;
    }
}


/// <summary>
/// Connects a controlled missile to Bolt. The controlling peer queues right-stick commands after
/// launch, and ExecuteCommand either steps the missile with that input and writes the result or
/// restores the missile from a result when resetState is true.
/// </summary>
[RequireComponent(typeof(SC_ControlledMissileBehaviour))]
public class ControlledMissileController : Bolt.EntityEventListener<IControlledMissileState> {
    private SC_ControlledMissileBehaviour controlledMissile;
    private ControlledShotInput inputModule;

    private bool active = false;

    private void OnEnable(){
        if(inputModule == null){
            // The input module is added once and reused across enables.
            inputModule = gameObject.AddComponent<ControlledShotInput>();
        }
    }

    public override void Attached() {

        ControlledMissileSettings settings = (ControlledMissileSettings)(entity.AttachToken);

        // Lookup, owner and launch subscription happen only on the first attach, so reattaching a
        // reused object does not subscribe OnLaunch twice.
        if (controlledMissile == null) {
            controlledMissile = GetComponent<SC_ControlledMissileBehaviour>();
            controlledMissile.Owner = (Players)settings.owner;
            controlledMissile.OnControlActive += OnLaunch;
        }

        state.SetTransforms(state.Transform, controlledMissile.transform, controlledMissile.RenderTransform);
    }

    public void OnDisable(){
        inputModule.Deactivate(controlledMissile);
        active = false;
    }

    public override void SimulateController()
    {

        // Stays false until OnLaunch finds this peer has control and a player is steering.
        if(!active){ return; }

        IControlledMissileCommandInput input = ControlledMissileCommand.Create();
        input.RightJoy = inputModule.GetInputDirection();

        entity.QueueInput(input); // <-- Sends the input to "our" simulation and the command to the server if we have control
    }

    public override void ExecuteCommand(Command command, bool resetState) {

        ControlledMissileCommand cmd = (ControlledMissileCommand)command;

        // resetState rewinds the missile to the command's stored result; otherwise the input is
        // applied and the new state is written into the result.
        if (resetState) {
            controlledMissile.SetTransformation(cmd.Result.Position, cmd.Result.Rotation, cmd.Result.TargetVelocity);
        } else {
            controlledMissile.UpdateRightJoy(cmd.Input.RightJoy.normalized);
            controlledMissile.UpdateControllableShot();
            Vector3 position;
            Quaternion rotation;
            Vector3 velocity;
            controlledMissile.GetTransformation(out position, out rotation, out velocity);
            cmd.Result.Position = position;
            cmd.Result.Rotation = rotation;
            cmd.Result.TargetVelocity = velocity;
        }
    }

    private void OnLaunch() {
        if (entity.HasControl) {
            inputModule.Activate(controlledMissile.TankOwner.TankInput.RewiredPlayer, controlledMissile);
            active = inputModule.IsPlayerControlled;
        }
    }
}
