/*
 * Implements a pooled volcano stone projectile. It places a landing marker at its target and
 * leaves a trail while flying. On impact it plays a reusable explosion and deactivates itself, so
 * its pool can hand it out again.
 */
using UnityEngine;

public class VolcanoStone : BaseShot
{
    [Header("Vulcano Stone")]
    [SerializeField]
    GameObject targetMarker;

    [SerializeField]
    ParticleSystem trail;
    [SerializeField]
    GameObject stoneExplosionPrefab;
    GameObject stoneExplosion;

    float colliderRadius;
    
    public override void Initialize()
    {
        if (initialized)
            return;
        colliderRadius = GetComponent<SphereCollider>().radius;
        // The marker, the explosion and the detached trail live beside the stone under its parent,
        // so they stay put while the stone moves or is deactivated; OnDestroy removes them.
        targetMarker.transform.parent = transform.parent;
        targetMarker.SetActive(false);
        stoneExplosion = Instantiate(stoneExplosionPrefab, transform.position, Quaternion.identity, transform.parent);
        stoneExplosion.SetActive(false);

        base.Initialize();
    }
    private void OnDestroy()
    {

        if (stoneExplosion != null)
            Destroy(stoneExplosion);
        if (targetMarker != null)
            Destroy(targetMarker);
        if (trail != null)
            Destroy(trail.gameObject);
    }

    public void SetTarget(Vector3 target)
    {
        targetMarker.SetActive(true);
        targetMarker.transform.position = target + new Vector3(0, 0.07f, 0);        
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // DestroyShot detaches the trail so it can fade out; enabling the stone reattaches the
        // trail and restarts it.
        trail.transform.parent = transform;
        trail.transform.localPosition = Vector3.zero;
        trail.Play();

       
    }

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        timer = 0;
        if (OnShotDestroyed != null)
            OnShotDestroyed(this);

        targetMarker.SetActive(false);
        stoneExplosion.transform.position = transform.position;
        // Deactivating and then reactivating restarts the explosion even if it was still active.
        stoneExplosion.SetActive(false);
        stoneExplosion.SetActive(true);
        trail.transform.parent = transform.parent;
        trail.Stop();            
        gameObject.SetActive(false);        
    }

    private void FixedUpdate()
    {
        RaycastCollision();
    }
    protected override void RaycastCollision(ShotCollisionMethod method = ShotCollisionMethod.BOXCAST)
    {

        // The cast covers one physics step of travel plus 0.3 plus the collider radius. At speed
        // 20 with a 0.02 s step, that is 0.4 + 0.3 + radius.
        CheckCollision(Boxcast(transform.position, 0.1f, rbody.velocity , rbody.velocity.magnitude*Time.fixedDeltaTime+0.3f+colliderRadius,collisionMask.Variable));

    }

    
}
