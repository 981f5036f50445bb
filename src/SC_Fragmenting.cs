/*
 * A shot that, when destroyed, spreads a ring of pooled fragments at a fixed height and gives each
 * one a lifetime varied around the fragment prefab's. OnEnable seeds Unity's global Random, and
 * Fragmentation draws the lifetime offsets from it.
 */
using UnityEngine;
using FMODUnity;

public class SC_Fragmenting : BaseShot{

    [SerializeField]
    private ObjectPool fragments;
    [SerializeField]
    private IntVariable seed;
    private BaseShot shot;

    [SerializeField]
    private int numOfFragments = 5;
    [SerializeField]
    private float durationVariation = 0.2f;
    private float randomDuration;

    private Vector3 velocity;

    [SerializeField]
    [EventRef]
    private string splitSnd = "";

    public override void Initialize(){

        base.Initialize();
    }

    protected override void OnEnable(){

        //making use of "randomness"
        Random.InitState(seed.Variable);
        base.OnEnable();
    }

    void FixedUpdate(){

        if (!fixedUpdate){
            fixedUpdate = true;
        }
    }

    void Update(){

        if (fixedUpdate){
            fixedUpdate = false;

            RaycastCollision(ShotCollisionMethod.LINECAST);
        }

        UpdateLifeTimer();
    }


    /// <summary>
    /// The passed point is ignored; both the fragments and the base destroy use this shot's
    /// position.
    /// </summary>
    public override void DestroyShot(Vector3 pointOfDestruction){
        Fragmentation();
    }


    void Fragmentation(){

        // With 5 fragments the yaw steps by 72°.
        float angleSpread = 360f/numOfFragments;

        RuntimeManager.PlayOneShot(splitSnd, transform.position);

        // Each fragment's lifetime varies around the prefab's, not around what the last burst left.
        float baseDuration = fragments.Prefab.GetComponent<BaseShot>().MaxDuration;
        for(int i=0; i<numOfFragments; i++){

            shot = fragments.GetAvailable().GetComponent<BaseShot>();

            // Fragments start at height 1 whatever the shot's own height.
            shot.transform.position = new Vector3(
                this.transform.position.x,
                1f,
                this.transform.position.z
            );

            shot.transform.eulerAngles = new Vector3(0f, i*angleSpread, 0f);

            // A missing shotInfo is skipped silently; the fragment still launches.
            try{
                shotInfo.AddSubshot(
                    new ShotInfo(shot, owner, shotInfo.weaponFireType, shotInfo.weaponID, false)
                );
            }catch(System.NullReferenceException){

            }
            
            //making use of fixed random - sorry about it
            randomDuration = Random.Range(-durationVariation, durationVariation);
            // Float Random.Range includes both ends, so a base of 2 with variation 0.2 gives
            // lifetimes from 1.8 to 2.2.
            randomDuration += baseDuration;
            shot.MaxDuration = randomDuration;
            

            velocity = shot.InitialVelocity;
            shot.SetVelocity(velocity);
            shot.Owner = owner;
            shot.gameObject.SetActive(true);
        }

        base.DestroyShot(this.transform.position);
        
    }

}
