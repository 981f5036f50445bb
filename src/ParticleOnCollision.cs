using UnityEngine;

// For initial prototypes: placed a particle system on the ground,
// to show a "dust cloud" like effect whenever one of the shards hit the playing field.

// create a particle based on the collision between a shard and the playing field.

[RequireComponent(typeof(Collider))]
public class ParticleOnCollision : MonoBehaviour
{
    // the actual particle system.
    public ParticleSystem collisionParticlePrefab;
    // this is used for filtering collision events.
    public LayerMask collisionMask;
    // internal particle system used for the collision event.
    private ParticleSystem collisionParticle;

    void Start()
    {
        // create a new particle system and then immediately stop it,
        // so it won't show up on the playing field from the beginning.
        collisionParticle = Instantiate(collisionParticlePrefab);
        collisionParticle.Stop();
    }

    /// <summary>
    /// Only the first matching trigger plays the effect, because the collider is then disabled.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!CanCollide(other, collisionMask))
        {
            return;
        }
        // One instance per shard is reused. It is placed at the shard's position, not at the
        // contact point.
        TriggerParticle(collisionParticle, transform.position);
        DisableCollider();
    }

    // Trigger the particle system. 
    void TriggerParticle(ParticleSystem ps, Vector3 position)
    {
        // move the particle to the right position and make rotationless.
        ps.transform.position = position;
        ps.transform.rotation = Quaternion.identity;
        if (ps.isPlaying)
        {
            ps.Stop();
        }
        // with this particle system, it needs to be restarted if still playing, maybe a bug.
        ps.Play();
    }

    // check if the object should be able to trigger the collision.
    private bool CanCollide(Collider other, LayerMask layerMask)
    {
        // Tests the layer's bit against the mask; for example, layer 8 is bit 256, which must be
        // set in the mask.
        return ((1 << other.gameObject.layer) & layerMask) != 0;
    }

    // Prevents the shards from blocking the player.
    private void DisableCollider()
    {
        GetComponent<Collider>().enabled = false;
    }
}
