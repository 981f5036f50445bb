/*
 * A lobbed grenade that pulls itself down with its own force, predicts where its arc meets the
 * collision mask to place a warning marker, and linecasts once per frame after a physics step. The
 * marker is created once in Initialize and stopped, then moved and replayed each time SetVelocity
 * runs. On destruction the trail is detached to the grenade's parent and the marker is stopped.
 */
using UnityEngine;

public class SC_Grenade : BaseShot{
    [SerializeField]
    private Transform trailPosition;
    [SerializeField]
    private ParticleSystem trail;

    [SerializeField]
    private ParticleSystemPlayer warningTargetPrefab;
    private ParticleSystemPlayer warningTarget;

    /// <summary>
    /// Used both by the FixedUpdate force and by CalculateTrajectory; the marker is placed right
    /// only while both use it.
    /// </summary>
    private float g = 19.62f;

    private float totalTime;
    private Vector3 hitPosition;
    private Ray ray;
    private RaycastHit hit;

    public override void Initialize(){

        #region trail & position
        if (trailPosition == null && transform.Find("TrailPosition") != null)
        {
            trailPosition = transform.Find("TrailPosition");
        }

        if (trail == null)
        {
            trail = transform.Find("Trail").GetComponent<ParticleSystem>();
        }
        #endregion

            base.Initialize();
            //gravity has to be controlled
            rbody.useGravity = false;

        #region warning target
        if (warningTargetPrefab != null && warningTarget == null)
        {
            // Created under the grenade's parent at height 0.14 and stopped until a velocity is
            // set.
            warningTarget = Instantiate(warningTargetPrefab,
            new Vector3(transform.position.x, 0.14f, transform.position.z),
            Quaternion.identity,
            transform.parent);
            warningTarget.Stop();
        }
        #endregion
    }

    protected override void OnEnable(){

        base.OnEnable();
        InitTrail();
    }

    public override void SetVelocity(Vector3 velocity){

        // The base velocity setup runs first, so the prediction reads the rigidbody velocity as it
        // stands after it.
        base.SetVelocity(velocity);
        InitTargetMarker();
    }

    void InitTrail(){

        if (trail != null){

            if (!trail.gameObject.activeInHierarchy){
                trail.gameObject.SetActive(true);
            }
            trail.Stop();

            if (trailPosition != null){
                trail.transform.parent = trailPosition;
            }
            else{
                trail.transform.parent = transform;
            }
            trail.transform.localPosition = vector_zero;
            trail.Play();
        }
    }

    void InitTargetMarker(){

        if (warningTarget != null){
            CalculateTrajectory(out hitPosition);
            warningTarget.transform.position = hitPosition + vector_up * 0.1f;

            if (!warningTarget.gameObject.activeInHierarchy){
                warningTarget.gameObject.SetActive(true);
            }
            warningTarget.Play();
        }
    }

    private void CalculateTrajectory(out Vector3 position)
    {
        // At speed 15 this is 2·15·0.7071/19.62 ≈ 1.081, times 1.13 ≈ 1.222, giving samples from 0
        // to 1.2 in 0.1 steps.
        totalTime = 2 * rbody.velocity.magnitude * Mathf.Sin(45f * Mathf.Deg2Rad) / g;
        totalTime *= 1.13f;
        position = this.transform.position;
        Vector3 lastPosition = position;
        Vector3 currentPosition = position;

        Vector3 veloCopy = rbody.velocity;

        float timePassed = 0f;

        for (float i = 0f; i < totalTime; i += 0.1f)
        {
            timePassed = i;

            // Position at time i from the launch point and velocity under constant g.
            currentPosition = transform.position
                + (veloCopy * timePassed)
                + (vector_up * -g * Mathf.Pow(timePassed, 2) * 0.5f);

            if (RaycastTargetMarker(lastPosition, currentPosition - lastPosition, out position))
            {
                break;
            }
            lastPosition = currentPosition;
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
        // A miss returns the segment start, so with no hit the marker goes to the start of the
        // last segment tried.
        hitPosition = position;
        return false;
    }

    protected override void OnDisable(){

        ResetRigidbodyVelocity();
        TerminateShotInfo();
    }



    void FixedUpdate(){

        // Force g times mass gives acceleration g whatever the mass, replacing the Rigidbody
        // gravity turned off in Initialize.
        rbody.AddForce(vector_up * -g * rbody.mass);

        if (!fixedUpdate){
            fixedUpdate = true;
        }
    }

    void Update()
    {

        if (fixedUpdate)
        {
            fixedUpdate = false;

            RaycastCollision(ShotCollisionMethod.LINECAST);
        }

        UpdateLifeTimer();

    }

    public override void DestroyShot(Vector3 pointOfDestruction){

        if (trail != null){
            trail.transform.parent = transform.parent;
        }

        if(warningTarget != null){
            warningTarget.Stop();
        }

        base.DestroyShot(pointOfDestruction);
    }
}
