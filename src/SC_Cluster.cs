/*
 * Simulates a lobbed shell that pulls itself down with its own force, shows a marker where its arc
 * is predicted to meet the collision mask, and on destruction scatters a ring of pooled grenades.
 * SetVelocity places the marker by stepping the same arc that the FixedUpdate force produces.
 * FixedUpdate raises a flag that Update consumes, so the linecast collision check runs at most
 * once per frame and only after a physics step. Each grenade's speeds come from a seeded Random.
 */
using UnityEngine;
using FMODUnity;

public class SC_Cluster : BaseShot{
    [Header("Cluster")]
    [SerializeField]
    private ObjectPool grenades;
    [SerializeField]
    private Transform trailPosition;
    [SerializeField]
    private ParticleSystem trail;
    [SerializeField]
    private ParticleSystemPlayer targetMarkerPrefab;

    private ParticleSystemPlayer targetMarker;
    [SerializeField]
    private int clusters = 5;

    /// <summary>
    /// Cloned in Initialize, so the per-grenade increments in UnleashCluster advance this shot's
    /// own copy and leave the shared asset's value alone.
    /// </summary>
    [SerializeField]
    private IntVariable rngSeed;

    [SerializeField]
    [EventRef]
    private string grenadeSlitSnd;
    private BaseShot shot;
    private Vector3 velo;

    private float totalTime;
    private Vector3 hitPosition;
    private Quaternion quaternion_identity = Quaternion.identity;
    private Ray ray;
    private RaycastHit hit;
    /// <summary>
    /// Used both for the force in FixedUpdate and by CalculateTrajectory; the marker lands right
    /// only while both use this one value.
    /// </summary>
    private float g = 19.62f;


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

        #region warning target
        if (targetMarkerPrefab != null && targetMarker == null)
        {
            // Parented to the shell's parent rather than the shell, so the marker stays at the
            // predicted spot while the shell flies.
            targetMarker = Instantiate(targetMarkerPrefab, transform.parent);
        }

        //randomness of cluster shot path
        rngSeed = Instantiate(rngSeed);

        #endregion

        base.Initialize();
        //gravity has to be controlled
        rbody.useGravity = false;
    }

    protected override void OnEnable(){

        base.OnEnable();
        InitTrail();
    }

    public override void SetVelocity(Vector3 velocity){

        base.SetVelocity(velocity);
        InitTargetMarker();
    }

    void InitTrail(){

        if(trail == null){ 
            return; 
        }

        if(! trail.gameObject.activeInHierarchy){ 
            trail.gameObject.SetActive(true);
        }
        trail.Stop();

        if(trailPosition != null){
            trail.transform.parent = trailPosition;
        }
        else{
            trail.transform.parent = transform;
        }

        trail.transform.localPosition = vector_zero;
        trail.Play();
    }

    void InitTargetMarker(){

        if (targetMarker == null){
            return;
        }

        CalculateTrajectory(out hitPosition);
        targetMarker.transform.position = (hitPosition + vector_up*0.1f);
        if (!targetMarker.gameObject.activeInHierarchy){
            targetMarker.gameObject.SetActive(true);
        }
        targetMarker.Play();
    }

    void CalculateTrajectory(out Vector3 position){

        // Flight time for a 45° launch at the current speed, padded by 1.13. At speed 10 this is
        // 2·10·0.7071/19.62 ≈ 0.721, times 1.13 ≈ 0.815, so samples run at i = 0, 0.1, … 0.8. At
        // zero speed the loop never runs and the marker lands on the shell itself.
        totalTime = 2 * rbody.velocity.magnitude * Mathf.Sin(45f * Mathf.Deg2Rad) / g;
        totalTime *= 1.13f;
        position = this.transform.position;
        Vector3 lastPosition = position;
        Vector3 currentPosition = position;

        Vector3 veloCopy = rbody.velocity;

        float timePassed = 0f;

        // i steps by 0.1 s up to totalTime; each pair of samples is joined by a raycast until one
        // hits.
        for (float i = 0f; i < totalTime; i += 0.1f) {
            timePassed = i;

            currentPosition = transform.position 
                + (veloCopy * timePassed)
                + (vector_up * -g * Mathf.Pow(timePassed,2) * 0.5f);

            // On a miss, position is overwritten with the segment start, so if nothing is hit the
            // result is the start of the last segment tested.
            if(RaycastTargetMarker(lastPosition, currentPosition - lastPosition, out position)){
                break;
            }
            lastPosition = currentPosition;
        }
    }

    bool RaycastTargetMarker(Vector3 position, Vector3 direction, out Vector3 hitPosition){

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

    protected override void OnDisable(){

        ResetRigidbodyVelocity();
        TerminateShotInfo();
    }

    void FixedUpdate(){

        if (!fixedUpdate){ 
            fixedUpdate = true; 
        }

        // Force g times mass gives acceleration g whatever the mass, replacing the Rigidbody
        // gravity that Initialize turns off.
        rbody.AddForce(vector_up*-g*rbody.mass);
    }

    void Update(){

        if (fixedUpdate){
            fixedUpdate = false;

            RaycastCollision(ShotCollisionMethod.LINECAST);
        }

        UpdateLifeTimer();
    }

    protected override void DealDamage(Vector3 hitPoint){

        base.DealDamage(hitPoint);
    }

    /// <summary>
    /// The passed point is ignored; the cluster and the base destroy both use the shell's current
    /// position. The trail moves out to the shell's parent first, so it no longer follows this
    /// transform.
    /// </summary>
    public override void DestroyShot(Vector3 pointOfDestruction){

        if (trail != null){
            trail.transform.parent = transform.parent;
        }

        if (targetMarker != null){
            targetMarker.Stop();
        }

        UnleashCluster();
        base.DestroyShot(transform.position);
    }

    void UnleashCluster(){

        TanknarokProfiler.BeginSample("SC_Cluster.UnleashCluster() - sample");

        // Even yaw spacing: 5 clusters give 72°, so the grenades face 0, 72, 144, 216 and 288
        // degrees around world up.
        float angleSpread = 360f/clusters;

        RuntimeManager.PlayOneShot(grenadeSlitSnd, transform.position);

        for(int i=0; i<clusters; i++){

            shot = grenades.GetAvailable().GetComponent<BaseShot>();
            shot.transform.position = transform.position + transform.up;
            shot.transform.rotation = quaternion_identity;
            shot.transform.RotateAround(shot.transform.position, vector_up, i*angleSpread);

            // If shotInfo is missing, the grenade still launches; the failure is only logged when
            // the SHOTINFO log category is active.
            try{
                shotInfo.AddSubshot(
                    new ShotInfo(shot, owner, shotInfo.weaponFireType, shotInfo.weaponID, false)
                );
            }catch(System.NullReferenceException){
                if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOTINFO)){
                    Debug.LogError("NullReference in SC_Cluster when adding subshot to shotinfo");
                }
            }

            //making use of fixed random - sorry about it
            Random.InitState(rngSeed.Variable);

            // Re-seeding before each grenade makes its speeds depend only on the current seed
            // value. Integer Random.Range excludes the upper bound, so forward speed is a whole
            // number from 4 to 7 and upward speed from 6 to 9.
            velo = (shot.transform.forward * Random.Range(4, 8)) + (shot.transform.up * Random.Range(6, 10));
            shot.SetVelocity(velo);
            shot.Owner = owner;
            shot.gameObject.SetActive(true);
            rngSeed.Variable++;
        }

        TanknarokProfiler.EndSample();
    }
}
