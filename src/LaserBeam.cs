/*
 * Draws a continuous beam with the LineRenderer fetched in Start, so Update relies on Start having
 * run first. While active, each frame raycasts forward up to range against collisionMask, deals
 * damage at the hit when its layer is in damageMask, and places the spark at the target. While
 * inactive, the target collapses to the muzzle so the beam retracts. The Active setter switches
 * the muzzle flash, scorch painter, sound and spark through ActivateLaser.
 */
using FMODUnity;
using UnityEngine;

public class LaserBeam : BaseShot
{
    
    [Header("Laser Beam Settings")]
    [SerializeField] LayermaskVariable damageMask;
    [SerializeField] float range;

    [SerializeField] bool lerpShorter = true;
    [SerializeField] bool lerpFurther = true;
    [SerializeField] float lerpSpeed = 10f;

    [Header("Particle Systems")]
    [SerializeField] ParticleSystem spark;
    [SerializeField] GameObject muzzleFlash;
    [SerializeField] SplatTexturePainter scorchmarkPainter;

    [Header("Sound")]
    bool playBeamSound = true;
    public bool PlayBeamSound {
        get { return playBeamSound; }
        set {
            playBeamSound = value;
        }
    }

    [FMODUnity.EventRef, UnityEngine.SerializeField]
    string shootLaserSnd;
    StudioEventEmitter audioSource;

    Vector3 targetPosition = Vector3.zero;

    LineRenderer laser;

    bool active = true;

    public bool Active {
        get { return active; }
        set {
            ActivateLaser(value);
            active = value;
        }
    }

    public float Range {
        get { return range; }
        set { range = value; }
    }

    void Start()
    {
        laser = gameObject.GetComponent<LineRenderer>();
    }

    void Update()
    {

        laser.SetPosition(0, transform.position);

        if (active)
        {
            
            // target position should only be updated when weapon is active
            if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, range, (int) collisionMask.Variable))
            {
                targetPosition = hit.point;
                if (damageMask.InColliderMask(hit.collider.gameObject.layer))
                {
                    // This runs on every frame the ray stays on a damageable collider, so damage
                    // is applied per frame rather than once.
                    DealDamage(hit.point);
                }
            }
            else
            {
                targetPosition = transform.position + transform.forward * range;
            }
            spark.transform.position = targetPosition;
        }
        else
        {
            targetPosition = transform.position;
        }
        
        // A false lerpShorter makes the beam shrink instantly, a false lerpFurther makes it extend
        // instantly, and every other case eases toward the target.
        if (!lerpShorter && (targetPosition - transform.position).magnitude < (laser.GetPosition(1) - transform.position).magnitude)
        {
            laser.SetPosition(1, targetPosition);
        }
        else if (!lerpFurther && (targetPosition - transform.position).magnitude > (laser.GetPosition(1) - transform.position).magnitude)
        {
            laser.SetPosition(1, targetPosition);
        }
        else
        {
            // The end covers the fraction deltaTime * lerpSpeed of the remaining gap: at lerpSpeed
            // 10 and 0.016 s that is 16% per frame.
            laser.SetPosition(1, Vector3.Lerp(laser.GetPosition(1), targetPosition, Time.deltaTime * lerpSpeed));
        }
    }

    void ActivateLaser(bool activate)
    {
        muzzleFlash.SetActive(activate);
        scorchmarkPainter.SetActive(activate);
        if (activate)
        {
            // The emitter is looked up and given its event only on the first activation, and
            // playBeamSound is read only at activation time.
            if (audioSource == null)
            {
                audioSource = GetComponent<StudioEventEmitter>();
                audioSource.Event = shootLaserSnd;
            }

            if (playBeamSound)
            {
                audioSource.Play();
            }

            spark.Play();
        }
        else
        {
            if (audioSource != null)
            {
                audioSource.Stop();
            }

            spark.Stop();
        }
    }
}
