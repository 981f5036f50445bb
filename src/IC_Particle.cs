using UnityEngine;

/// <summary>
/// Plays a particle burst where this object is hit or broken. The burst is one instance placed
/// beside this object, so it keeps playing when this object is hidden or deactivated.
/// </summary>
public class IC_Particle : IC_Base
{
    [SerializeField]
    private ParticleSystem particlePrefab;

    private ParticleSystem particles;

    private void Start()
    {
        Initialize();
    }

    protected override void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
        ForceSpawnParticles();
    }

    protected override void OnCustomCollisionEnter(InteractableCollider ic, Collision collision)
    {
        ForceSpawnParticles();
    }

    protected override void OnExternalTrigger(InteractableCollider ic, GameObject gameObject)
    {
        ForceSpawnParticles();
    }

    /// <summary>
    /// Plays the burst at this object's position, also where no hit reached this object, as on a
    /// client told of a break by the server.
    /// </summary>
    public void ForceSpawnParticles()
    {
        if (particles == null)
        {
            particles = Instantiate(particlePrefab, transform.parent);
        }

        particles.transform.position = transform.position;
        particles.transform.rotation = transform.rotation;
        particles.Play();
    }
}
