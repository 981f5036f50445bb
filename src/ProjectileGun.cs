/*
 * Fires pooled projectiles from a Spawnpoint child on a fixed cycle after a start delay. Before
 * each shot it squashes the Visual child, and on firing it pushes the parent rigidbody back. One
 * timer drives both phases: it counts up to startDelay, then resets on each shot and counts up to
 * shotRate. Guns controlled by OTHER cycle only after TriggerShotSequence has been called.
 */
using UnityEngine;

public class ProjectileGun : Saveable_Entity
{
    enum ControlledBy { ME, OTHER }
    enum GunState { WAITING_TO_START, ACTIVE }

    /// <summary>
    /// Defaults to ME, the first enum value.
    /// </summary>
    ControlledBy controlledBy;
    GunState gunState;

    [Header("Gun settings")]
    public float startDelay = 2f;
    public float shotRate = 2f;
    public float shotForce = 10f;
    float timer;

    [Header("Projectile"), SerializeField] GameObject projectile;

    bool shotTriggeredByOther;

    ObjectPool pool;
    Transform spawnPoint;

    Transform visual;

    [Header("Animation"), SerializeField] AnimationCurveVariable anticipationCurve;
    Vector3 initialScale;

    System.Action<Vector3> OnShoot;

    Rigidbody rbody;

    private void Start()
    {
        visual = transform.Find("Visual");
        initialScale = visual.localScale;

        spawnPoint = transform.Find("Spawnpoint");

        pool = new ObjectPool(transform, projectile, 3);

        rbody = gameObject.GetComponentInParent<Rigidbody>();
    }

    void OnDestroy()
    {
        pool.Terminate();
    }

    private void Update()
    {
        switch (gunState)
        {
            case GunState.WAITING_TO_START:
                // The timer is not reset on reaching startDelay, so with the defaults of 2 and 2
                // the first ACTIVE frame finds timer equal to shotRate and fires at once.
                if (UpdateAndCheckTimer(startDelay))
                    gunState = GunState.ACTIVE;

                break;

            case GunState.ACTIVE:
                switch (controlledBy)
                {
                    case ControlledBy.ME:
                        if (UpdateAndCheckTimer(shotRate))
                            Shoot();
                        else
                            Anticipate(shotRate);

                        break;

                    case ControlledBy.OTHER:
                        if (shotTriggeredByOther)
                        {
                            if (UpdateAndCheckTimer(shotRate))
                                Shoot();
                            else
                                Anticipate(shotRate);
                        }

                        break;
                }
                break;
        }
    }

    void Anticipate(float shotRate)
    {
        // t runs from 0 to 1 over the shot interval. animValue = 1 − curve(t) widens x and y and
        // shrinks z by the same fraction, e.g. 0.2 scales x and y by 1.2 and z by 0.8.
        float t = timer / shotRate;
        float animT = anticipationCurve.Variable.Evaluate(t);
        float animValue = 1f - animT;

        float xAnim = initialScale.x + (initialScale.x * animValue);
        float yAnim = initialScale.y + (initialScale.y * animValue);
        float zAnim = initialScale.z - (initialScale.z * animValue);

        visual.transform.localScale = new Vector3(xAnim, yAnim, zAnim);
    }

    public void Shoot()
    {
        timer = 0f;

        BaseShot shot = pool.GetAvailable().GetComponent<BaseShot>();

        shot.transform.position = spawnPoint.position;

        Vector3 shotVel = spawnPoint.forward * shotForce;
        shot.SetVelocity(shotVel);

        shot.gameObject.SetActive(true);

        //Recoil
        if(rbody != null)
        {
            Vector3 horizShotVel = new Vector3(shotVel.x, 0f, shotVel.z);
            rbody.AddForce(-horizShotVel, ForceMode.Impulse);
            // Adds a random integer yaw torque from -360 up to 359 on top of the horizontal recoil
            // impulse.
            rbody.AddTorque(new Vector3(0, Random.Range(-360, 360), 0));
        }

        OnShoot?.Invoke(shotVel);
    }
    
    bool UpdateAndCheckTimer(float duration)
    {
        timer = Mathf.Min(timer + Time.deltaTime, duration);

        // Min clamps the timer to duration, so this equality holds once the limit is reached.
        if (timer == duration)
            return true;
        return false;
    }

    /// <summary>
    /// Arms an OTHER-controlled gun and restarts its cycle from zero.
    /// </summary>
    public void TriggerShotSequence(float shotRate)
    {
        shotTriggeredByOther = true;
        timer = 0f;
    }
}
