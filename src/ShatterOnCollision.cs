using UnityEngine;

// script for when a skull is too close to the playing field.

public class ShatterOnCollision : MonoBehaviour
{
    // the "shard explosion" prefab.
    public GameObject shatteredPrefab;

    /// <summary>
    /// Any collision shatters the skull, whatever the layer; the shards take its position and
    /// rotation.
    /// </summary>
    void OnCollisionEnter()
    {
        // spawn a "shard explosion".
        Instantiate(shatteredPrefab, transform.position, transform.rotation);
        // destroy the skull object.
        Destroy(gameObject);
    }
}
