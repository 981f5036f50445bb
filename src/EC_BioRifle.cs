using System.Collections.Generic;
using UnityEngine;

public class EC_BioRifle : MonoBehaviour
{
    [SerializeField]
    private List<ParticleSystem> explosionStages = new List<ParticleSystem>();

    private int lastExplosionStage = 0;

    /// <summary>
    /// Disables last explosion stage, then enables and plays the particle effect for the new stage
    /// </summary>
    /// <param name="explosionStage"></param>
    public void Initialize(int explosionStage)
    {
        // Does nothing when no stages are configured, so indexing below cannot fail.
        if (explosionStages.Count == 0)
            return;

        // Disable last stage
        explosionStages[lastExplosionStage].gameObject.SetActive(false);

        // Init new explosion
        explosionStage = Mathf.Clamp(explosionStage, 0, explosionStages.Count - 1);
        var explosion = explosionStages[explosionStage];
        explosion.gameObject.SetActive(true);

        explosion.Play();
        lastExplosionStage = explosionStage;
    }
}
