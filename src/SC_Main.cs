/*
 * A plain projectile that applies the inherited gravity vector as a force, linecasts once per
 * frame after a physics step, and clears its velocity and shot info when disabled.
 */
using UnityEngine;

public class SC_Main : BaseShot{

    public override void Initialize(){

        base.Initialize();
    }

    protected override void OnDisable(){

        ResetRigidbodyVelocity();
        TerminateShotInfo();
    }

    void FixedUpdate(){

        rbody.AddForce(gravity*rbody.mass);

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
}
