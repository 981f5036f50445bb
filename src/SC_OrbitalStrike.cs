/*
 * Throws an orbital beacon that falls under its own gravity, shows its predicted landing point and
 * then calls down a series of SC_OrbitalBeam bombs where it lands. SetVelocity places the target
 * marker through CalculateTrajectory, and CheckCollision reacts to hits. The first valid hit
 * recolours the beacon, precomputes drop offsets in PrepareOrbital and freezes the body. Update
 * then follows the hit collider, and OrbitalBehaviour drops one pooled bomb every
 * delayBetweenBombs. After numberOfBombs drops the beacon deactivates, and OnDisable resets its
 * flags, target and velocity.
 */
using UnityEngine;
using System.Collections.Generic;
using Bolt;

public class SC_OrbitalStrike : BaseShot
{
    [Header("Orbital Strike Settings")]
    [SerializeField] private bool dangerousToSelf = true;
    /// <summary>
    /// This count includes the bomb at the origin: PrepareOrbital adds the zero offset plus
    /// numberOfBombs − 1 random ones.
    /// </summary>
    [SerializeField] private int numberOfBombs = 10;
    [SerializeField] private float delayBetweenBombs = 0.5f;
    [SerializeField] private float heightOffset = 0.1f;
    [SerializeField] private float spacingBetweenBombs = 3f;
    /// <summary>
    /// Bombs taken from the pool; DeactivateOrbital prunes the ones already inactive.
    /// </summary>
    private List<GameObject> currentBombs = new List<GameObject>();
    [SerializeField] private IntVariableList orbitalRandomSeeds;
    [SerializeField] private IntVariable seedIndex;
    [SerializeField] private ObjectPool bombList;
    [SerializeField] private float dangerRadius = 5f;
    [SerializeField] private ParticleSystemPlayer targetMarkerPrefab;
    private ParticleSystemPlayer targetMarker;
    private ColorChangeListener targetMarkerColorChanger;
    [SerializeField] private ParticleSystemPlayer warningParticle;
    private ParticleSystem.MainModule mainModule;
    [SerializeField] private TankPropertiesList tanks;
    [SerializeField] private MeshRenderer meshRenderer;
    private List<Vector3> dropPositions = new List<Vector3>();
    private RotationAroundAxis rotationScript;
    private Transform originalParent;
    private Vector3 oldPos;
    private bool activated = false;
    private bool isFollowing = false;
    private Transform target;
    private Vector3 stuckPosition;
    private SoundEmitter_Tick soundEmitter;
    /// <summary>
    /// Total rejected candidates allowed in one PrepareOrbital before spacing is no longer
    /// enforced.
    /// </summary>
    private int totalTries = 10;

    [SerializeField] private IntVariable randomSeed;

    private int dropPositionIndex;
    private float orbitalTimer;
    private int bombsDropped;
    private bool orbitalIsRunning;
    private int tries;
    /// <summary>
    /// Downward acceleration applied in FixedUpdate and assumed by CalculateTrajectory; Rigidbody
    /// gravity is turned off in Initialize.
    /// </summary>
    private float g = 19.62f;

    private float totalTime;
    private Vector3 hitPosition = Vector3.zero;
    private Ray ray;
    private RaycastHit hit;

    #region MonoBehaviour
    private void FixedUpdate()
    {
        // Scaling the force by mass gives an acceleration of g whatever the mass.
        rbody.AddForce(vector_up * -g * rbody.mass);

        if (!fixedUpdate)
        {
            fixedUpdate = true;
        }
    }

    private void Update()
    {
        if (fixedUpdate)
        {
            fixedUpdate = false;
            RaycastCollision(ShotCollisionMethod.LINECAST);
        }

        // A target that has been deactivated releases the beacon so it stops following.
        if (target != null && !target.gameObject.activeInHierarchy)
            {
            target = null;
                transform.parent = originalParent;
                isFollowing = false;
            }

            if (isFollowing && target != null)
            {
                // Moves by the target's displacement since the last frame, so the beacon keeps its
                // offset on a moving target.
                transform.position += target.transform.position - stuckPosition;
            }

            if (target != null)
            {
                stuckPosition = target.transform.position;
            }

        if (orbitalIsRunning && bombsDropped < numberOfBombs)
        {
            OrbitalBehaviour();
        }
    }
    #endregion

    protected override void OnEnable()
    {
        if (!initialized)
        {
            Initialize();
        }

        // The colour listener is set up once, and only when the owner's tank properties are found.
        if (targetMarkerColorChanger == null && tanks.GetTank(owner) != null)
        {
            targetMarkerColorChanger = targetMarker.GetComponent<ColorChangeListener>();
            targetMarkerColorChanger.Initialize(tanks.GetTank(owner));
        }

        if (rotationScript == null)
        {
            rotationScript = GetComponentInChildren<RotationAroundAxis>();
        }

        rotationScript.enabled = true;

        rbody.isKinematic = false;

        soundEmitter.enabled = true;

        // Starting at the full delay makes the first bomb drop on the first OrbitalBehaviour
        // frame.
        orbitalTimer = delayBetweenBombs;
        dropPositionIndex = 0;
        bombsDropped = 0;

        StorePosition();
    }

    protected override void OnDisable()
    {
        ResetRigidbodyVelocity();
        rbody.isKinematic = false;
        activated = false;
        orbitalIsRunning = false;

        target = null;
        isFollowing = false;

        if (warningParticle != null)
        {
            warningParticle.Stop();
        }

        TerminateShotInfo();
    }

    public override void Initialize()
    {
        base.Initialize();

        rbody.useGravity = false;
        originalParent = transform.parent;

        soundEmitter = gameObject.GetComponent<SoundEmitter_Tick>();

        if (targetMarkerPrefab != null && targetMarker == null)
        {
            targetMarker = Instantiate(targetMarkerPrefab, transform.parent);
        }

        if (meshRenderer != null)
        {
            // Gives this instance its own material, so ChangeColor's texture change stays on this
            // beacon.
            meshRenderer.material = new Material(meshRenderer.material);
        }

        if (warningParticle != null)
        {
            // MainModule is a handle into the particle system, so ChangeColor's startColor
            // assignment through it reaches the particles.
            mainModule = warningParticle.GetComponent<ParticleSystem>().main;
        }
    }

    private void InitTargetMarker()
    {
        if (!initialized)
        {
            Initialize();
        }

        if (tanks.GetTank(owner) != null)
        {
            if (targetMarkerColorChanger == null)
            {
                targetMarkerColorChanger = targetMarker.GetComponent<ColorChangeListener>();
            }

            targetMarkerColorChanger.Initialize(tanks.GetTank(owner));
        }

        CalculateTrajectory(out hitPosition);
        targetMarker.transform.position = hitPosition + vector_up * 0.1f;

        if (!targetMarker.gameObject.activeInHierarchy)
        {
            targetMarker.gameObject.SetActive(true);
        }

        targetMarker.Play();
    }

    /// <summary>
    /// Sets the velocity of the shot and the arrow direction to match.
    /// </summary>
    /// <param name="velocity">Velocity to match</param>
    public override void SetVelocity(Vector3 velocity)
    {
        base.SetVelocity(velocity);

        InitTargetMarker();
    }

    private void CalculateTrajectory(out Vector3 position)
    {
        // Flight time assumes a 45° launch: 2·v·sin45°/g. Example: speed 10 gives 0.72 s, or 0.815
        // s after the 1.13 factor, sampled from 0.0 to 0.8 s.
        this.totalTime = (2f * rbody.velocity.magnitude * Mathf.Sin(Mathf.PI / 4f)) / g;
        this.totalTime *= 1.13f;

        position = transform.position;
        Vector3 oldPos = position;
        Vector3 newPos = position;
        Vector3 velocity = rbody.velocity;

        float totalTime = 0;

        // The sampled time runs up to totalTime in 0.1 s steps.
        for (float T = 0f; T < this.totalTime; T += 0.1f)
        {
            totalTime = T;
            newPos = this.transform.position + (velocity * totalTime) + vector_up * -g * Mathf.Pow(totalTime, 2) * .5f;


            // Stops at the first segment that meets the mask; otherwise the marker goes to the
            // start of the last segment tested.
            if (RaycastTargetMarker(oldPos, newPos - oldPos, out position))
                break;

            oldPos = newPos;
        }
    }

    private bool RaycastTargetMarker(Vector3 position, Vector3 direction, out Vector3 hitPosition)
    {
        ray.origin = position;
        ray.direction = direction;

        if (Physics.Raycast(ray, out hit, direction.magnitude, collisionMask.Variable))
        {
            hitPosition = hit.point;
            return true;
        }

        hitPosition = position;
        return false;
    }

    public void ChangeColor()
    {
        if (tanks != null && meshRenderer != null)
        {
            TankPropertiesContent tank = tanks.GetTank(owner);

            if (tank == null)
            {
                UnityEngine.Debug.LogError("Orbital Strike: Tank is null");
                return;
            }

            meshRenderer.material.mainTexture = tank.PlayerMaterial.mainTexture;

            if (warningParticle != null && tank != null)
            {
                mainModule.startColor = tank.PlayerMaterial.GetColor("_SilhouetteColor");
            }
        }
    }

    protected override void CheckCollision(RaycastHit hit)
    {
        // Once the beacon has stuck, further hits are ignored.
        if (activated || hit.collider == null)
            return;

        TankBehaviour suicidedTank = hit.collider.GetComponent<TankBehaviour>();
        // Hitting the owner's own tank or an object with this shot's tag does not make it stick.
        if (suicidedTank != null && owner == suicidedTank.Player ||
            hit.collider.tag == this.gameObject.tag)
            return;

        if ((collisionMask.Variable | (1 << hit.collider.gameObject.layer)) == collisionMask.Variable)
            OrbitalHit(hit.collider);
    }

    private void OrbitalHit(Collider other)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOT))
        {
            Debug.Log("Orbital attached to " + other.name, other.gameObject);
        }

        ChangeColor();
        PrepareOrbital();
        target = other.transform;
        stuckPosition = other.transform.position;
        // Kinematic, so physics stops moving it; from here its position follows the target in
        // Update.
        rbody.isKinematic = true;

        if (rotationScript == null)
        {
            rotationScript = GetComponentInChildren<RotationAroundAxis>();
        }

        rotationScript.enabled = false;
        targetMarker.Stop();
        activated = true;

        soundEmitter.enabled = false;

        isFollowing = true;
        orbitalIsRunning = true;
    }

    private void PrepareOrbital()
    {
        Vector3 pos = warningParticle.transform.position;
        warningParticle.transform.position = new Vector3(pos.x, 1, pos.z);
        warningParticle.transform.rotation = Quaternion.identity;
        warningParticle.Play();

        dropPositions.Clear();
        tries = 0;

        // In a running multiplayer Bolt session, Random is reseeded from the seed list so the drop
        // offsets follow that seed; the index wraps from 10 back to 0.
        if (BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
        {
            Random.InitState(orbitalRandomSeeds.Variable[seedIndex.Variable]);
            seedIndex.Variable++;
            if (seedIndex.Variable >= 10)
            {
                seedIndex.Variable = 0;
            }
        }

        oldPos = transform.position;
        // The zero offset puts the first bomb directly under the beacon.
        dropPositions.Add(vector_zero);
        Vector3 pos_;

        for (int i = 0; i < numberOfBombs - 1; i++)
        {
            pos_ = GetDropPosition();
            bool available = true;

            if (dropPositions.Count > 1)
            {
                // Starts at 1 so the zero offset is not checked against spacing.
                for (int j = 1; j < dropPositions.Count; j++)
                {
                    if (Vector3.Distance(dropPositions[j], pos_) < spacingBetweenBombs)
                    {
                        available = false;
                    }
                }
            }

            // A rejected candidate retries the same slot. Because tries is not reset per slot,
            // after 10 rejections in total every later candidate is accepted. Example: with
            // spacing 3, a candidate 2 units from an accepted offset is rejected.
            if (available || tries >= totalTries)
            {
                oldPos = pos_;
                dropPositions.Add(pos_);
            }
            else
            {
                i--;
                tries++;
            }
        }
    }

    private Vector3 FindDropPosition(Vector3 position)
    {
        Ray ray = new Ray(position + vector_up * 40, -vector_up);
        if (Physics.Raycast(ray, out RaycastHit hit, 40, collisionMask.Variable))
        {
            return hit.point;
        }

        return position;
    }


    private void OrbitalBehaviour()
    {
        orbitalTimer += Time.deltaTime;

        if (orbitalTimer >= delayBetweenBombs)
        {
            orbitalTimer = 0;
            // Each bomb is registered as a subshot of this shot before it is placed and activated.
            SC_OrbitalBeam bomb = bombList.GetAvailable().GetComponent<SC_OrbitalBeam>();
            shotInfo.AddSubshot(new ShotInfo(bomb, owner, shotInfo.weaponFireType, shotInfo.weaponID, false));

            currentBombs.Add(bomb.gameObject);
            // Offsets are added to the current position, which may have moved with the target,
            // then projected down from heightOffset above it, within 100 units.
            bomb.transform.position = RaycastPosition(dropPositions[dropPositionIndex] + transform.position);

            bomb.Owner = owner;

            bomb.gameObject.SetActive(true);
            bombsDropped++;
            dropPositionIndex++;

            if(bombsDropped >= numberOfBombs)
            {
                DeactivateOrbital();
            }
        }
    }

    private void DeactivateOrbital()
    {
        orbitalIsRunning = false;

        // Iterates backwards so that RemoveAt doesn't shift entries not yet visited.
        for(int i = currentBombs.Count - 1; i >= 0; i--)
        {
            if (!currentBombs[i].activeInHierarchy)
            {
                currentBombs.RemoveAt(i);
            }
        }

        warningParticle.Stop();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Generates the dropped orbital bomb startpositions.
    /// </summary>
    /// <param name="position">Position</param>
    /// <returns></returns>
    private Vector3 RaycastPosition(Vector3 position)
    {
        Ray ray = new Ray(position + vector_up * heightOffset, -vector_up);
        if (Physics.Raycast(ray, out RaycastHit hit, 100, collisionMask.Variable))
        {
            return hit.point;
        }

        return position;
    }

    /// <summary>
    /// Generates the drop position
    /// </summary>
    /// <returns>Vector3</returns>
    private Vector3 GetDropPosition()
    {
        // Example: a dangerRadius of 5 gives a point up to 5 units from the beacon in x and z.
        Vector2 randPoint = (Random.insideUnitCircle * dangerRadius);
        Vector3 pos = new Vector3(randPoint.x, 0, randPoint.y);

        Ray ray = new Ray(transform.position + pos + vector_up * heightOffset, -vector_up);
        if (Physics.Raycast(ray, out RaycastHit hit, 100, collisionMask.Variable))
        {
            // Returned relative to the beacon, including the height of the ground hit; a miss
            // returns the flat offset.
            return hit.point - transform.position;
        }

        return pos;
    }

    /// <summary>
    /// Draw dangerRadius
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, dangerRadius);
    }
}
