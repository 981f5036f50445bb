/*
 * Spawns particle effects on radial-menu selection from a pool. RunBehaviour creates a shared
 * parent object once, then reuses an inactive pooled particle or instantiates a new one. It makes
 * the particle follow the given transform and restarts it. The parent is static and shared by
 * every instance of this type, and Reset clears both the pool list and that parent reference.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RadialMenuSelectionBehaviour_SpawnParticle", menuName = "Scriptable Object/Special/RadialMenu/Behaviour/SpawnParticle", order = 1)]
public class RadialMenuSelectionBehaviour_SpawnParticle : RadialMenuSelectionBehaviour
{
    public ParticleSystem particleSystemPrefab;
    string particleParentName = "Particle parent";
    /// <summary>
    /// Static, so all assets of this type share one parent, and Reset on any of them drops the
    /// reference for all; the GameObject itself is not destroyed here.
    /// </summary>
    static Transform particleParent;
    static bool particleParentCreated = false;
    List<ParticleSystem> particles = new List<ParticleSystem>();

    public override void Reset()
    {
        particles.Clear();
        particleParent = null;
        particleParentCreated = false;
    }

    public override void RunBehaviour(Transform trans)
    {
        if (!particleParentCreated)
        {
            CreateParticleParent();
        }

        ActivateParticle(trans);
    }

    void ActivateParticle(Transform trans)
    {
        ParticleSystem particle = GetParticleFromPool();

        // Works because CreateNewParticle adds FollowTransform3D to every pooled instance.
        particle.gameObject.GetComponent<FollowTransform3D>().Initialize(trans);

        particle.gameObject.SetActive(true);
        // Stopping first makes a reused particle restart from the beginning.
        particle.Stop();
        particle.Play();
    }

    ParticleSystem GetParticleFromPool()
    {
        foreach (ParticleSystem particle in particles)
        {
            // Unused particle found
            if (!particle.gameObject.activeInHierarchy)
            {
                return particle;
            }
        }

        // None free - create new Particle
        return CreateNewParticle();
    }

    ParticleSystem CreateNewParticle()
    {
        ParticleSystem particle = GameObject.Instantiate(particleSystemPrefab, particleParent);
        particle.gameObject.AddComponent(typeof(FollowTransform3D));
        // Created inactive; ActivateParticle switches it on right after it is returned.
        particle.gameObject.SetActive(false);
        particles.Add(particle);

        return particle;
    }

    void CreateParticleParent()
    {
        particleParent = new GameObject().transform;
        particleParent.gameObject.name = particleParentName;
        particleParentCreated = true;
    }
}
