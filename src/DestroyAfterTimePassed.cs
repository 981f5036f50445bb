using UnityEngine;

// script attached to shards

public class DestroyAfterTimePassed : MonoBehaviour
{
    public float secondsBeforeDestroy = 3;
    private float destructionDelay = 1f;
    private float timePassed;
    private bool destroying;
    private MeshCollider mc;
    private float randomSecondsBeforeDestroy;
    void Start()
    {
        mc = GetComponent<MeshCollider>();
        // give all shards a random time when to disappear.
        randomSecondsBeforeDestroy = Random.Range(secondsBeforeDestroy * 0.75f, secondsBeforeDestroy * 1.25f);
    }

    void Update()
    {
        timePassed += Time.deltaTime;
        // first check if enough time has passed, then disable the collider that 
        // is used for collision detection (to prevent the shards sometimes blocking the player)
        if (!destroying && timePassed > randomSecondsBeforeDestroy)
        {
            destroying = true;
            // the static shards have no collider.
            if (mc != null)
            {
                mc.enabled = false;
            }
        }
        // after enough time has passed, scale the object down, then completely destroy it.
        if (destroying && timePassed <= randomSecondsBeforeDestroy + destructionDelay)
        {
            // Scale moves toward zero by 1 per second, so a scale above 1 is not yet zero when the
            // shard is destroyed.
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.zero, destructionDelay * Time.deltaTime);
        }
        else if (destroying && timePassed > randomSecondsBeforeDestroy + destructionDelay)
        {
            Destroy(gameObject);
        }

    }
}
