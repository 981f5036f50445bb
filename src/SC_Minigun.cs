/*
 * Fires a burst of hitscan shots from a followed barrel and draws a fading line for each one.
 * Initialize builds one ShotTrail per shot, each pairing a line renderer with an impact particle
 * and a scorch painter. SetBarrelToFollow, CalculateFireRate and SetSpreadMultiplier supply the
 * barrel, delay and spread that Shoot reads, so they take effect only if called before activation.
 * OnEnable starts Shoot, which raycasts each shot, places its impact effect and applies damage,
 * waiting fireRate between shots. Update shrinks every trail and deactivates the object once all
 * have faded, and OnDisable resets the trails for the next activation.
 */
using UnityEngine;
using System.Collections;
using Bolt;

public class SC_Minigun : BaseShot
{
    private Transform barrelToFollow;

    private float fireRate;

    /// <summary>
    /// Each activation fires this many trails; CalculateFireRate divides the weapon rate by it, and
    /// Update waits until this many trails are inactive.
    /// </summary>
    private int numberOfShots = 5;
    private float spreadMultiplier;

    [SerializeField] private ParticleSystem sparkExplosionPrefab;
    private ParticleSystem sparkExplosion;

    [SerializeField] private LineRenderer shotTrailPrefab;

    public ShotTrail[] shots;

    [Header("Minigun spesific")]
    [SerializeField] private float range = 10;

    private Vector3 explosionHeighOffset = new Vector3(0, 0.15f, 0);
    [Header("Randomness")]
    [SerializeField] private IntVariable rngSeed;

    private string shotSnd;

    public override void Initialize()
    {
        if(initialized)
        {
            return;
        }

        base.Initialize();

        // One trail and one impact particle are created per shot, once; the particles sit under
        // this object's parent rather than under it, which is why OnDestroy removes them itself.
        shots = new ShotTrail[numberOfShots];

        for(int i = 0; i < numberOfShots; i++)
        {
            shots[i] = new ShotTrail(Instantiate(shotTrailPrefab, Vector3.zero, Quaternion.identity, transform), Instantiate(sparkExplosionPrefab, transform.parent));
        }
    }

    public void SetBarrelToFollow(Transform barrel)
    {
        this.barrelToFollow = barrel;
    }

    public void CalculateFireRate(float weaponFireRate)
    {
        // Example: a weapon rate of 1.0 gives 0.2 s between each of the five shots, which Shoot
        // waits after every trail.
        fireRate = weaponFireRate / numberOfShots;
    }

    public void SetSpreadMultiplier(float multiplier)
    {
        this.spreadMultiplier = multiplier;
    }

    public void SetShotSnd(string shotSnd)
    {
        this.shotSnd = shotSnd;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if(initialized)
        {
            // Shoot runs up to its first yield inside this call, so the first trail is already set
            // before the next Update counts inactive trails.
            StartCoroutine(Shoot());
        }
    }

    protected override void OnDisable()
    {
        barrelToFollow = null;

        // Reset also marks each trail active at zero positions, so each one needs a full trail
        // duration in Update before it counts as faded again.
        foreach (ShotTrail trail in shots)
        {
            trail.Reset();
        }

        base.OnDisable();
    }

    private void OnDestroy()
    {
        //Destroy all instantiated objects in case of load between scenes.
        for(int i = 0; i < numberOfShots; i++)
        {
            Destroy(shots[i].impactParticle.gameObject);
        }
    }

    public void Update()
    {
        // Counts faded trails; once all have finished, the shot reports itself destroyed and
        // deactivates, which also stops the Shoot coroutine.
        int enableInactives = 0;
        foreach (ShotTrail tail in shots)
        {
            tail.UpdateTrail();

            if (!tail.active)
            {
                enableInactives++;
            }
        }

        if (enableInactives == numberOfShots)
        {
            OnShotDestroyed?.Invoke(this);
            gameObject.SetActive(false);
        }
    }

    private IEnumerator Shoot()
    {
        // Without a barrel set, no shot is fired.
        if (barrelToFollow != null)
        {
            for (int shotsFired = 0; shotsFired < numberOfShots; shotsFired++)
            {
                ShotTrail trail = shots[shotsFired];

                transform.position = barrelToFollow.position;
                // Yaw spreads up to ±15° scaled by spreadMultiplier (0.5 gives ±7.5°), while pitch
                // always spreads ±2°.
                float yaw = Random.Range(-15f, 15f) * spreadMultiplier;
                float pitch = Random.Range(-2f, 2f) * 1;
                 transform.rotation = barrelToFollow.rotation *
                                     Quaternion.Euler(pitch, yaw, 0f);

                // Shot length varies by up to one unit each way: a range of 10 gives 9 to 11.
                float randomRangeOffset = Random.Range(-1f, 1f);

                // Flags if a shot has hit a collider to avoid further calculations if a shot did collide.
                bool didHit = false;

                // Tilts the direction down toward ground height: from y = 1 with a level forward
                // and length 10, the ray drops about 1 unit over 10. The ray starts one unit
                // behind the barrel.
                Vector3 flatVec = (transform.forward * (range + randomRangeOffset) - new Vector3(0, transform.position.y, 0)).normalized;
                Ray ray = new Ray(transform.forward * -1 + transform.position, flatVec);

                if (Physics.Raycast(ray, out RaycastHit hit, range + randomRangeOffset, collisionMask.Variable))
                {
                    didHit = true;
                    trail.impactParticle.transform.position = hit.point + explosionHeighOffset;
                    trail.impactParticle.transform.rotation = Quaternion.LookRotation(Vector3.Cross(hit.normal, transform.right), hit.normal);
                    if (!trail.impactParticle.gameObject.activeSelf)
                    {
                        trail.impactParticle.gameObject.SetActive(true);
                    }
                    trail.impactParticle.Play();
                    trail.scorchMark.TriggerSplat();
                    trail.positions[1] = hit.point;

                    // The bit test passes only when the hit layer is already in the collision
                    // mask.
                    if ((collisionMask.Variable | (1 << hit.collider.gameObject.layer)) == collisionMask.Variable)
                    {
                        DealDamage(hit.point);
                    }
                }

                // On a miss the trail and impact effect end at the full ray length; Stop before
                // Play restarts the particle from its beginning.
                if (!didHit)
                {
                    Vector3 relHitPos = ray.origin + ray.direction * (range + randomRangeOffset);
                    trail.positions[1] = relHitPos;
                    trail.impactParticle.transform.position = relHitPos;
                    trail.impactParticle.transform.eulerAngles = Vector3.zero;
                    trail.impactParticle.Stop();
                    trail.impactParticle.Play();
                    trail.scorchMark.TriggerSplat();
                }

                trail.positions[0] = ray.origin;

                trail.Set();

                yield return new WaitForSeconds(fireRate);
            }
        }
    }

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
       // Unneccesary
    }
}

/// <summary>
/// Class that holds the line renderer used for the trail effect.
/// </summary>
public class ShotTrail
{
    public LineRenderer shotTrail;
    public ParticleSystem impactParticle;
    public SplatTexturePainter scorchMark;

    private float timer = 0f;
    /// <summary>
    /// Each trail collapses over this many seconds after Set.
    /// </summary>
    private float trailDuration = 0.2f;

    public bool active;
    public Vector3[] positions = new Vector3[2];

    public ShotTrail(LineRenderer shotTrail, ParticleSystem impactParticle)
    {
        this.shotTrail = shotTrail;
        this.impactParticle = impactParticle;
        // The impact particle starts stopped and inactive; Shoot activates it when a shot hits.
        this.impactParticle.Stop();
        this.scorchMark = impactParticle.GetComponentInChildren<SplatTexturePainter>();
        impactParticle.gameObject.SetActive(false);
    }

    public void Reset()
    {
        timer = 0;
        positions[0] = Vector3.zero;
        positions[1] = Vector3.zero;
        this.Set();
    }

    public void Set()
    {
        shotTrail.SetPositions(positions);
        timer = 0;
        active = true;
    }

    public void UpdateTrail()
    {
        // Clamping lets timer reach trailDuration exactly, which the equality test below needs.
        // Example: with 0.05 s frames, t runs 0.25, 0.5, 0.75, 1, moving the line's start onto the
        // impact point so the line shrinks to nothing.
        timer = Mathf.Min(timer + Time.deltaTime, trailDuration);

        float t = timer / trailDuration;

        Vector3 interPosition = Vector3.Lerp(this.positions[0], this.positions[1], t);

        shotTrail.SetPosition(0, interPosition);

        if(timer == trailDuration)
        {
            active = false;
        }
    }
}
