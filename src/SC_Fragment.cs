/*
 * A raycasting shot whose visual scales along a curve over its lifetime. After a delay it also
 * casts back along its velocity, and it is always destroyed where it stands.
 */
using UnityEngine;

public class SC_Fragment : BaseShot {

    [SerializeField]
    private AnimationCurveVariable scaleCurve;
    [SerializeField]
    private Transform visual;

    private Vector3 originScale = Vector3.one;

    [SerializeField]
    private float delayBeforeRaycastingBehind = 1f;
    private bool raycastBehind = false;

    public override void Initialize(){
        
        base.Initialize();
        originScale = visual.localScale;
    }

    protected override void OnEnable(){

        raycastBehind = false;//clear from previous deploys
        base.OnEnable();
    }

    protected override void OnDisable(){

        TerminateShotInfo();
    }

    void FixedUpdate(){

        if (!fixedUpdate){
            fixedUpdate = true;
        }
    }

    void Update(){

        // Once timer reaches the delay, the flag stays set until the next enable clears it.
        if(!raycastBehind && timer >= delayBeforeRaycastingBehind){
            raycastBehind = true;
        }

        if (fixedUpdate){
            fixedUpdate = false;

            RaycastCollision(ShotCollisionMethod.RAYCAST);

            if(raycastBehind){
                RaycastCollision(-rbody.velocity, ShotCollisionMethod.RAYCAST);
            }
        }

        UpdateLifeTimer();

        //scaling over time
        float percentOfLifetime = timer / maxDuration;
        // The lifetime fraction feeds the curve: at timer 0.5 with maxDuration 2, the curve is
        // read at 0.25 and scales the size captured in Initialize.
        visual.localScale = originScale * scaleCurve.Variable.Evaluate(percentOfLifetime);
    }

    public override void DestroyShot(Vector3 pointOfDestruction){

        base.DestroyShot(transform.position);
    }
}
