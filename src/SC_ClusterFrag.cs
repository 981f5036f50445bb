/*
 * A pooled fragment shot that falls under the inherited gravity vector, linecasts once per frame
 * after a physics step, and keeps a particle trail attached while flying. On destruction the trail
 * is handed to the shot's parent and stopped.
 */
using UnityEngine;

public class SC_ClusterFrag : BaseShot{
    [SerializeField]
    private ParticleSystem trail;

    public override void Initialize(){

        if (!initialized){
            base.Initialize();
        } 
    }

    protected override void OnEnable(){

        if (!initialized){ 
            Initialize(); 
        }

        MoveTrailToPosition();
        StorePosition();
    }

    void MoveTrailToPosition(){

        if (!trail.gameObject.activeInHierarchy){ 
            trail.gameObject.SetActive(true);
        }

        trail.transform.parent = this.transform;
        trail.transform.localPosition = vector_zero;
        trail.Play();
    }

    void MoveTrailToWorld(){

        trail.transform.parent = transform.parent;
        trail.Stop();
    }

    protected override void OnDisable(){
    
        ResetRigidbodyVelocity();
        TerminateShotInfo();
    }

    public override void DestroyShot(Vector3 pointOfDestruction){

        MoveTrailToWorld();
        base.DestroyShot(pointOfDestruction);
    }

    /// <summary>
    /// After MoveTrailToWorld the trail sits under the shot's parent, so it would not be destroyed
    /// with this object unless removed here.
    /// </summary>
    void OnDestroy(){
        Destroy(trail.gameObject);
    }

    void FixedUpdate(){

        if (!fixedUpdate){
            fixedUpdate = true;
        }

        rbody.AddForce(gravity*rbody.mass);
    }

    void Update(){

        if (fixedUpdate){
            fixedUpdate = false;

            RaycastCollision(ShotCollisionMethod.LINECAST);
        }

        UpdateLifeTimer();
    }
}
