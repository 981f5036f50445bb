/*
 * A pooled shot with no gravity force of its own that linecasts once per frame after a physics
 * step. It carries a trail, which is detached and stopped on destruction.
 */
using UnityEngine;

public class SC_Explosive : BaseShot {

    [SerializeField]
    private ParticleSystem trail;

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!trail.gameObject.activeInHierarchy)
        {
            trail.gameObject.SetActive(true);
        }
        trail.transform.parent = this.transform;
        trail.transform.localPosition = vector_zero;
        trail.Play();
        // Adds a downward speed equal to the mass on each enable; a mass of 2 adds 2 units per
        // second downward.
        rbody.velocity += new Vector3(0f, -rbody.mass, 0f);
    }

    void FixedUpdate()
    {

        if (!fixedUpdate)
        {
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

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        trail.transform.parent = this.transform.parent;
        trail.Stop();
        base.DestroyShot(pointOfDestruction);

    }

    protected void OnTriggerEnter(Collider other){
    }
}
