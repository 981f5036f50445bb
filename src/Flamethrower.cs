/*
 * A flame weapon that works in one of two modes chosen by rayCast. One mode is a LineRenderer beam
 * that damages the first hit within range on every frame; the other is a trigger volume that
 * damages whatever stays inside it. Setting Active starts or stops the sound and particles. Update
 * then uses the stored active flag either to aim the beam or to arm the trigger.
 */
using UnityEngine;

public class Flamethrower : BaseShot
{
    [Header("Flamethrower Settings")]

    [SerializeField]
    private int range;

    [SerializeField]
    private bool lerpShorter = true;

    [SerializeField]
    private bool lerpFurther = true;

    [SerializeField]
    private float lerpSpeed = 10;

    [Header("Method")]
    [SerializeField]
    private bool rayCast = true;

    [SerializeField]
    private ParticleSystem raycastFlames;

    [SerializeField]
    private ParticleSystem aoeFlames;

    private Vector3 targetPosition = Vector3.zero;

    private bool flamesActive;

    [Header("Particle Systems")]
    [SerializeField]
    private ParticleSystem flames;

    [Header("Sound")]
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip shootLaserSnd;

    private bool active = true;

    private bool playBeamSound = true;
    public bool PlayBeamSound { get { return playBeamSound; } set { playBeamSound = value; } }

    public bool Active
    {
        get
        {
            return active;
        }
        set
        {
            ActivateFlames(value);
            active = value;
        }
    }

    public int Range
    {
        get
        {
            return range;
        }
        set
        {
            range = value;
        }
    }

    LineRenderer lineRender;

    private void Start() 
    {
        lineRender = GetComponent<LineRenderer>();

        // Only the particle object for the chosen mode stays active.
        if (!rayCast) raycastFlames.gameObject.SetActive(false);
        else aoeFlames.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (rayCast)
            RayCastFlames();
        else
            AreaOfEffectFlames();
    }

    private void RayCastFlames()
    {
        raycastFlames.gameObject.SetActive(true);

        lineRender.SetPosition(0, transform.position);

        RaycastHit hit;

        // While inactive, the target collapses onto the nozzle so the beam shrinks back; while
        // active, it ends at the first hit or at full range. collisionMask filters the layers the
        // ray can hit, and damage repeats on every frame the ray hits.
        if (active)
        {
            if (Physics.Raycast(transform.position, transform.forward, out hit, range, collisionMask.Variable))
            {
                targetPosition = hit.point;
                DealDamage(hit.point);
            }
            else
                targetPosition = transform.position + transform.forward * range;
        }
        else
            targetPosition = transform.position;

        // With lerpShorter off, a shrinking beam snaps to the target, and with lerpFurther off, a
        // growing beam does; otherwise the end point eases toward it. For example, lerpSpeed 10 at
        // 0.02 s per frame closes 20% of the remaining gap each frame.
        if (!lerpShorter && (targetPosition - transform.position).magnitude < (lineRender.GetPosition(1) - transform.position).magnitude)
            lineRender.SetPosition(1, targetPosition);
        else if (!lerpFurther && (targetPosition - transform.position).magnitude > (lineRender.GetPosition(1) - transform.position).magnitude)
            lineRender.SetPosition(1, targetPosition);
        else
            lineRender.SetPosition(1, Vector3.Lerp(lineRender.GetPosition(1), targetPosition, Time.deltaTime * lerpSpeed));

        // The flames sit at the beam's midpoint with a shape radius of half its length, so an
        // 8-unit beam puts them 4 units forward with radius 4.
        flames.transform.localPosition = Vector3.forward * (lineRender.GetPosition(1) - lineRender.GetPosition(0)).magnitude / 2;

        float distance = (lineRender.GetPosition(1) - lineRender.GetPosition(0)).magnitude;
        ParticleSystem.ShapeModule shapeMod = flames.shape;
        shapeMod.radius = distance / 2;
    }

    private void AreaOfEffectFlames()
    {
        lineRender.enabled = false;
        aoeFlames.gameObject.SetActive(true);

        // flamesActive is only refreshed in this mode, so in raycast mode it stays false and
        // OnTriggerStay never deals damage.
        if (active)
        {
            flamesActive = true;
        }
        else
        {
            flamesActive = false;
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Runs every physics step for each overlapping collider and damages at that collider's
        // position.
        if (flamesActive)
            DealDamage(other.transform.position);
    }

    private void ActivateFlames(bool activate)
    {
        if (activate)
        {
            // Both particle systems start or stop here whatever the mode; the sound plays only
            // when playBeamSound is set and both audio references exist.
            if (playBeamSound && audioSource != null && shootLaserSnd != null)
            {
                audioSource.clip = shootLaserSnd;
                audioSource.Play();
            }

            flames.Play();
            aoeFlames.Play();
        }
        else
        {
            if (audioSource != null)
                audioSource.Stop();

            flames.Stop();
            aoeFlames.Stop();
        }
    }
}
