/*
 * Animates one segment of an expanding ring hazard. Its two endpoints start at stored origins and
 * are interpolated outward toward radius along their own directions, with a LineRenderer drawn
 * between them, a trail effect stretched along the segment and the width shaped by a curve over
 * the lifetime. SetPoints must come before SetDirections, and Initialize before ResetConnection,
 * because each later call reads what the earlier one stored. Position is driven from outside
 * through Move with a 0–1 progress value. Each frame the segment raycasts at both endpoints:
 * players take damage, pulsators are triggered on the server, and world geometry other than the
 * parent ends the segment.
 */
using System;
using UnityEngine;

public class RingConnection : Hazard
{
    // Radius
    private float radius;
    // Direction
    private Vector3 directionPointA;
    /// <summary>
    /// Normalized in SetDirections. Each endpoint moves toward its own direction scaled by radius.
    /// </summary>
    private Vector3 directionPointB;
    // Direction from A --> B and B --> A
    private Vector3 directionAtoB;
    /// <summary>
    /// Computed from the points as they are when SetDirections runs and never updated afterwards.
    /// These serve as the directions of the player damage rays.
    /// </summary>
    private Vector3 directionBtoA;
    // Distance between A & B
    private float distanceBetweenPoints;
    // Origin
    private Vector3 originPointA;
    /// <summary>
    /// Captured by SetPoints. Move interpolates from these, and ResetConnection restores the
    /// current points to them.
    /// </summary>
    private Vector3 originPointB;
    // Current position
    private Vector3 pointA;
    private Vector3 pointB;
    // Line
    private LineRenderer line;
    /// <summary>
    /// Inspector width captured in Initialize, which the size curve scales each frame.
    /// </summary>
    private float originWidth;
    // Speed
    private float speed;
    /// <summary>
    /// Lifetime in seconds. The timer divided by this gives the curve time used by UpdateLineWidth.
    /// </summary>
    private float lifeTime = 4f;
    // Timer
    private float timer;

    [Header("Particles")]
    [SerializeField]
    private ParticleSystem trail;
    // Death settings
    [SerializeField]
    private ParticleSystem death;
    // variable to check if it's dead already or not
    private bool dead;

    [Header("Size")]
    [SerializeField]
    private AnimationCurve sizeOverTime;

    [Header("Collision")]
    [SerializeField]
    private LayerMask worldCollisionMask;
    [SerializeField]
    private LayerMask playerCollisionMask;
    // The parent object
    private Transform parent;

    // CatchUp Sim
    private bool catchingUp;

    public void Initialize()
    {
        line = GetComponent<LineRenderer>();
        originWidth = line.widthMultiplier;

        var emission = trail.emission;
        // Random.Range with integers excludes its upper bound, so each segment gets an emission
        // rate from 6 to 11.
        emission.rateOverTime = UnityEngine.Random.Range(6, 12);
    }

    public void ResetConnection()
    {
        pointA = originPointA;
        pointB = originPointB;

        // Restarting the timer makes the width curve begin again from time 0.
        timer = 0f;

        UpdateLine();
        UpdateLineWidth();

        line.enabled = true;
        trail.Play();
        dead = false;
    }

    public void SetDirections(Vector3 dirPointA, Vector3 dirPointB)
    {
        directionPointA = dirPointA.normalized;
        directionPointB = dirPointB.normalized;

        // Uses pointA and pointB as they are now, which is why SetPoints has to run first.
        directionAtoB = pointB - pointA;
        directionBtoA = pointA - pointB;
    }

    public void SetPoints(Vector3 A, Vector3 B)
    {
        pointA = A;
        pointB = B;

        originPointA = pointA;
        originPointB = pointB;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }

    public void SetRadius(float radius)
    {
        this.radius = radius;
    }

    public void SetLifeTime(float lifeTime)
    {
        this.lifeTime = lifeTime;
    }

    private void UpdateLine()
    {
        line.SetPosition(0, pointA);
        line.SetPosition(1, pointB);
    }

    private void Update()
    {
        if (catchingUp) return;
        // The timer keeps advancing after the segment is dead, but nothing else runs.
        timer += Time.deltaTime;
        if (!dead)
        {
            distanceBetweenPoints = Vector3.Distance(pointA, pointB);

            UpdateLine();
            UpdateLineWidth();
            UpdateTrail();

            CheckPlayerCollision();
            CheckLineCollision();
        }
    }

    /// <summary>
    /// Does the same work as Update except advancing the timer, so the width curve holds still
    /// during catch-up.
    /// </summary>
    private void IndependentUpdate()
    {
        if (!dead)
        {
            distanceBetweenPoints = Vector3.Distance(pointA, pointB);

            UpdateLine();
            UpdateLineWidth();
            UpdateTrail();

            CheckPlayerCollision();
            CheckLineCollision();
        }
    }

    //Simulate until catching up
    public void SimulateUpdate(float frames, float pastDist, float increment)
    {
        catchingUp = true;
        float ctDist = pastDist;
        // Batch size grows with the number of missed frames, capped from 1 to 10. Example: 25
        // frames gives Ceil(2.5) = 3, so the segment moves and checks collisions roughly every
        // third frame.
        float factor = Mathf.Clamp(Mathf.Ceil(frames / 10), 1, 10);
        for (int i = 0; i < (int)frames;)
        {
            // The body runs on every step, since i always lands on a multiple of the factor.
            if (i % factor == 0)
            {
                ctDist += increment * factor;
                Move(ctDist);
                IndependentUpdate();
            }
            // Clamping to frames makes the last pass enter the single-increment branch below.
            i = (int)Mathf.Min(i + factor, frames);
            if (i >= (int)frames)
            {
                ctDist += increment;
                Move(ctDist);
                IndependentUpdate();
            }
        }
        catchingUp = false;
    }

    /// <summary>
    /// distance is 0–1 progress along the path. At 1 or more the segment ends without a death
    /// effect, but the endpoints are still placed.
    /// </summary>
    public void Move(float distance)
    {
        if (distance >= 1)
        {
            DestroyLine(false);
        }
        MovePoint(ref pointA, originPointA, directionPointA, distance);
        MovePoint(ref pointB, originPointB, directionPointB, distance);
    }

    private void MovePoint(ref Vector3 point, Vector3 startPoint, Vector3 direction, float distance)
    {
        // Vector3.Lerp clamps progress, so values above 1 leave the point at direction × radius.
        // Example: origin (0,0,0), direction (1,0,0), radius 5 and progress 0.4 give (2,0,0).
        point = Vector3.Lerp(startPoint, direction * radius, distance);
    }

    private void UpdateTrail()
    {
        var shape = trail.shape;
        // Half the segment length as the shape radius makes emission span the line. The effect
        // sits at the midpoint, facing away from the local origin.
        shape.radius = distanceBetweenPoints / 2;
        trail.transform.localPosition = (pointA + pointB) / 2;
        trail.transform.rotation = Quaternion.LookRotation(trail.transform.localPosition);
    }

    private void UpdateLineWidth()
    {
        // Example: a timer of 2 with lifeTime 4 samples the curve at 0.5. Past the lifetime the
        // curve's own wrap mode decides the width.
        float duration = timer / lifeTime;

        float curveMultiplier = sizeOverTime.Evaluate(duration);

        line.widthMultiplier = originWidth * curveMultiplier;
    }

    // Deals damage to players
    private void CheckPlayerCollision()
    {
        // One-unit ray from endpoint A toward B. Ray normalizes its direction, so only colliders
        // right next to the endpoint are hit.
        Ray ray = new Ray(transform.position + pointA, directionAtoB);
        Debug.DrawRay(ray.origin, ray.direction, Color.cyan);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 1.0f, playerCollisionMask))
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                Debug.Log("Hit Collider: " + hit.collider.name);
            // Any tag containing PLAYER counts as a player, not only an exact match.
            if (hit.collider.tag.Contains("PLAYER"))
            {
                DealDamage(hit.point);
            }
            else if (hit.collider.CompareTag("Pulsator") && BoltNetwork.IsServer)
            {
                // trigger the turret
                hit.collider.GetComponent<ElectricRing>().Emit();
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                    Debug.Log("Trigger pulsator");
            }
        }
        // Mirrors the check above, starting from endpoint B and pointing toward A.
        ray = new Ray(transform.position + pointB, directionBtoA);
        if (Physics.Raycast(ray, out hit, 1.0f, playerCollisionMask))
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))   
                Debug.Log("Hit Collider: " + hit.collider.name);
            if (hit.collider.tag.Contains("PLAYER"))
            {
                DealDamage(hit.point);
            }
            else if (hit.collider.CompareTag("Pulsator") && BoltNetwork.IsServer)
            {
                // trigger the turret
                hit.collider.GetComponent<ElectricRing>().Emit();
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                    Debug.Log("Trigger pulsator");
            }
        }
    }
    // Check if line stops on a block or a block hits the line
    private void CheckLineCollision()
    {
        // The ray starts one unit behind endpoint A and runs one unit along its direction of
        // travel, covering the stretch that ends at the endpoint.
        Ray ray = new Ray(transform.position + pointA - directionPointA, directionPointA);
        Debug.DrawRay(ray.origin, ray.direction, Color.cyan);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 1.0f, worldCollisionMask))
        {
            // Hits on the parent are ignored so the owning object does not cut its own ring.
            if (hit.transform != parent)
            {
                DestroyLine();
            }
        }
        ray = new Ray(transform.position + pointB - directionPointB, directionPointB);
        if (Physics.Raycast(ray, out hit, 1.0f, worldCollisionMask))
        {
            if (hit.transform != parent)
            {
                DestroyLine();
            }
        }
    }

    public bool IsDead()
    {
        if (!dead)
            return false;

        return true;
    }

    /// <summary>
    /// Hides the line at once and sizes the death effect like the trail. The one-second Invoke
    /// names SetActiveFalse by string, so renaming that method silently breaks the call.
    /// </summary>
    public void DestroyLine(bool spawnDeathParticle = true)
    {
        dead = true;
        line.enabled = false;

        if (spawnDeathParticle)
        {
            var shape = death.shape;
            shape.radius = distanceBetweenPoints / 2;
            death.transform.localPosition = (pointA + pointB) / 2;
            death.transform.rotation = Quaternion.LookRotation(death.transform.localPosition);
            death.Play();
        }
        trail.Stop();
        Invoke("SetActiveFalse", 1f);
    }

    public void SetParent(Transform parent)
    {
        this.parent = parent;
    }

    private void SetActiveFalse()
    {
    }
}
