/*
 * Flies an arcing missile toward a randomized ground point and marks where it will land.
 * RandomizeMissileVelocity picks endPos and returns a launch velocity from
 * Utils.CalculateThrowData. SetVelocity then places the target marker at the point
 * CalculateTrajectory predicts by stepping the same gravity along the arc and raycasting each
 * segment. In flight, FixedUpdate applies downward acceleration g and turns the visual along the
 * velocity, while Update linecasts for collisions after physics steps. Arriving within 0.2 units
 * of endPos deals damage there and destroys the shot, which stops the trail and the marker.
 */
using Bolt;
using UnityEngine;

public class SC_Missile : BaseShot
{
    [Header("Missile")]
    public Vector3 startPos;
    public Vector3 endPos;
    public float spread = 3;
    public float distance;

    public float maxHeight = 10;
    /// <summary>
    /// Downward acceleration used both by MissileBehaviour's force and by the landing prediction,
    /// since Rigidbody gravity is turned off in Initialize.
    /// </summary>
    public float g = 400;
    private float v0 = 47f;

    private Transform visual;

    private ParticleSystem trail;
    [SerializeField] private ParticleSystemPlayer targetMarkerPrefab;
    private ParticleSystemPlayer targetMarker;

    private float totalTime;
    private Vector3 hitPosition;
    private Ray ray;
    private RaycastHit hit;

    private Vector3 myPos;

    /// <summary>
    /// Flips sign on each raycast only to alternate the debug ray colour.
    /// </summary>
    private int i = 1;

    public override void Initialize()
    {
        this.visual = transform.Find("Visual");

        trail = transform.Find("Trail").GetComponent<ParticleSystem>();

        if (targetMarkerPrefab != null && targetMarker == null)
        {
            // The marker is created once, under the missile's parent, and reused across
            // activations.
            targetMarker = Instantiate(targetMarkerPrefab, transform.parent);
        }

        base.Initialize();

        rbody.useGravity = false;
    }

    protected override void OnEnable()
    {
        if (!initialized)
        {
            Initialize();
        }

        InitTrail();

        StorePosition();
    }

    private void InitTrail()
    {
        if (!trail.gameObject.activeInHierarchy)
        {
            trail.gameObject.SetActive(true);
        }
       
        // DestroyShot detaches the trail, so it is re-attached and centred here on each
        // activation.
        trail.transform.parent = transform;
        trail.transform.localPosition = Vector3.zero;
        trail.Play();
    }

    private void InitTargetMarker()
    {
        CalculateTrajectory(out hitPosition);
        targetMarker.transform.position = hitPosition + vector_up * 0.1f;

        if (!targetMarker.gameObject.activeInHierarchy)
        {
            targetMarker.gameObject.SetActive(true);
        }

        targetMarker.Play();
    }

    private void CalculateTrajectory(out Vector3 position)
    {
        /*Calculate angle between the given velocity vector and the horisontal plane*/
        float f = Vector3.Angle(new Vector3(rbody.velocity.x, 0f, rbody.velocity.z), rbody.velocity);

        /* get total time in the air */
        this.totalTime = (2f * rbody.velocity.magnitude * Mathf.Sin(f * Mathf.Deg2Rad)) / g;
        // Flight time of an arc back to launch height is 2·v·sin(angle)/g. Example: speed 40 at
        // 45° with g 400 gives about 0.141 s, or 0.160 s after the 1.13 factor; the loop then
        // tests 100 segments of about 1.6 ms each.
        this.totalTime *= 1.13f;

        /* Go through all of the bullet path.
         After each step, do a linecast to find a ray between old position
         and new position. If Raycast(), position contains the hit point */
        //variable declarations
        position = transform.position;
        Vector3 oldPos = position;
        Vector3 newPos = position;
        Vector3 velocity = rbody.velocity;
        float totalTime;

        // If no segment hits, position is left at the start of the last segment tested.
        for (float T = 0f; T < 1f; T += 0.01f)
        {
            totalTime = this.totalTime * T;

            /* p = p0 + V*t + ½ g t² */
            newPos = this.transform.position + (velocity * totalTime) + vector_up * -g * Mathf.Pow(totalTime, 2) * .5f;

            if (RaycastTargetMarker(oldPos, newPos - oldPos, out position))
                break;

            oldPos = newPos;
        }
    }

    private bool RaycastTargetMarker(Vector3 position, Vector3 direction, out Vector3 hitPosition)
    {
        this.ray.origin = position;
        this.ray.direction = direction;
        i *= -1;
        Debug.DrawRay(position, direction, i == 1 ? Color.white : Color.black);

        if (Physics.Raycast(this.ray, out this.hit, direction.magnitude, collisionMask.Variable))
        {
            hitPosition = this.hit.point;
            return true;
        }
        
        hitPosition = position;
        return false;
    }

    public Vector3 RandomizeMissileVelocity(int seed)
    {
        this.startPos = this.transform.position;
        // Example: spread 3 and distance 20 put the target within 3 units of the missile and 20
        // units further along its flattened forward, with its height forced to 0.
        this.endPos = (Random.insideUnitSphere * this.spread) + this.transform.position;

        Vector3 direction = new Vector3(this.transform.forward.x, 0, this.transform.forward.z).normalized;
        endPos += direction * distance;
        endPos.y = 0;

        this.hitPosition = this.endPos;

        // The velocity is requested for the same g that MissileBehaviour applies, so the flight
        // follows the planned arc.
        Utils.ThrowData data = Utils.CalculateThrowData(this.startPos, this.endPos, this.maxHeight,-g );
        return data.velocity;
    }

    private void FixedUpdate()
    {
        // FixedUpdate sets the flag and Update clears it, so the linecast runs once per rendered
        // frame in which at least one physics step occurred.
        if (!fixedUpdate)
        {
            fixedUpdate = true;
        }

        MissileBehaviour();
    }

    private void Update()
    {
        if (fixedUpdate)
        {
            fixedUpdate = false;
            RaycastCollision(ShotCollisionMethod.LINECAST);
        }
        
    }

    private void MissileBehaviour()
    {
        rbody.AddForce(-vector_up * g, ForceMode.Acceleration);
        visual.rotation = Quaternion.LookRotation(rbody.velocity);

        // Coming within 0.2 units of endPos ends the flight with damage at endPos, whether or not
        // the linecast found a collider.
        if ((this.endPos - this.transform.position).magnitude < 0.2f)
        {
            rbody.velocity = Vector3.zero;
            DealDamage(this.endPos);
            DestroyShot(transform.position);
        }
    }

    private void DeactivateMissile()
    {
        rbody.velocity = new Vector3(0, 0, 0);
        gameObject.SetActive(false);
    }

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        // Detached and stopped, the trail leaves its already emitted particles in place when the
        // missile is deactivated.
        trail.transform.parent = transform.parent;
        trail.Stop();

        targetMarker.Stop();

        base.DestroyShot(pointOfDestruction);
    }

    public override void SetVelocity(Vector3 velocity)
    {
        base.SetVelocity(velocity);
        // The landing marker depends on the velocity just set, so it is placed after the base
        // call.
        InitTargetMarker();
    }
}
