/*
 * Draws a laser as a line from the moving shot back to a trailing tail point kept at most
 * maxDistance behind it. Each physics step casts from the tail to the head. On a hit the shot
 * stops and a spark plays; the tail then closes in at speed, with damage dealt every step, and the
 * shot destroys itself once the tail is within 0.1 units.
 */
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(StudioEventEmitter))]
public class SC_Laser : BaseShot{

    private LineRenderer laser;

    public float maxDistance = 0f;//how far should the laser be able to reach?

    [SerializeField]
    private LayermaskVariable damageMask;

    [SerializeField]
    private ParticleSystem sparkPrefab;
    private ParticleSystem spark;

    private bool hitRegistered = false;

    private Vector3 followerPosition;

    FMODUnity.StudioEventEmitter audioSource;

    public override void Initialize(){

        base.Initialize();
        audioSource = GetComponent<StudioEventEmitter>();

        // Guarded so the spark is instantiated only once.
        if (laser == null){
            laser = transform.Find("LaserVisual").GetComponent<LineRenderer>();
            spark = Instantiate<ParticleSystem>(sparkPrefab, transform.position, Quaternion.identity, transform);
            spark.Stop();
            initialized = true;
        }

    }

    protected override void OnEnable(){

        base.OnEnable();
        followerPosition = transform.position;
        laser.SetPosition(0, transform.position);
        laser.SetPosition(1, transform.position);
    }


    public void FixedUpdate(){

        if (!initialized)
        {
            Initialize();
        }

        laser.SetPosition(0, transform.position);

        // The tail stays at the spawn point until the head is more than maxDistance away, then is
        // held that far behind along forward. With maxDistance 10 and the head 12 from the tail,
        // the tail is moved to 10 behind the head.
        if (!hitRegistered && Vector3.Distance(followerPosition, transform.position) > maxDistance){
            followerPosition = transform.position - transform.forward * maxDistance;
        }
        else if(hitRegistered){
            followerPosition = Vector3.MoveTowards(followerPosition, transform.position, speed*Time.fixedDeltaTime);
        }
        laser.SetPosition(1, followerPosition);

        //only damage where contact occurred once
        if(hitRegistered){

            DealDamage(transform.position);

            if(Vector3.Distance(transform.position, followerPosition) < 0.1f){
                spark.Stop();
                hitRegistered = false;
                DestroyShot(transform.position);
            }
        }else{
            
            RaycastHit hit;

            //check if hit registered
            if(Physics.Raycast(followerPosition, transform.forward, out hit, 
            Vector3.Distance(followerPosition, transform.position), 
            collisionMask.Variable)){

                hitRegistered = true;

                spark.Play();

                rbody.velocity = Vector3.zero;

                // Deals damage at the hit point only if the hit layer's bit is in damageMask; the
                // later per-step damage has no such check.
                if (damageMask.Variable == (damageMask.Variable | (1 << hit.collider.gameObject.layer))){
                    DealDamage(hit.point);
                }

                
            }
        }
    }

}
