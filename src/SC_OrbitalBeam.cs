/*
 * Delivers one delayed strike. On activation it replays a warmup effect placed at its own position
 * under its parent. Update then plays the beam sound once after soundDelay and, at explosionDelay,
 * deals damage at its position and destroys itself; with the defaults that is sound at 0.3 s and
 * damage at 0.5 s.
 */
using UnityEngine;
using FMODUnity;

public class SC_OrbitalBeam : BaseShot
{
    [Header("Orbital")]
    [SerializeField] ParticleSystem warmupParticle;
    private bool soundPlayed = false;
    [SerializeField] private float explosionDelay = 0.5f;
    [SerializeField] private float soundDelay = 0.3f;
    [SerializeField] private StudioEventEmitter beamSound;

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void OnEnable()
    {
        if (!initialized)
        {
            Initialize();
        }

        if (!warmupParticle.gameObject.activeInHierarchy)
        {
            warmupParticle.gameObject.SetActive(true);
        }

        warmupParticle.Stop();
        warmupParticle.transform.parent = transform.parent;
        warmupParticle.transform.position = transform.position;
        warmupParticle.Play();

        // Reset on each activation so a reused beam plays its sound again.
        soundPlayed = false;
        StorePosition();
    }

    protected override void OnDisable()
    {
        TerminateShotInfo();
    }

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        base.DestroyShot(pointOfDestruction);
    }
    
    private void Update()
    {
        UpdateLifeTimer();

        if(timer >= soundDelay && !soundPlayed)
        {
            soundPlayed = true;
            beamSound.Play();
        }

        if (timer >= explosionDelay)
        {
            DealDamage(transform.position);
            DestroyShot(transform.position);
        }
    }
}
