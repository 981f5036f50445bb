/*
 * Destroys this harmless actor once any collider carrying a TankBehaviour enters its trigger.
 * Start pre-spawns the optional explosion and debris as inactive children. DestroyActor then
 * detaches and shows them, plays a death sound, hides the visual, raises OnActorDeath and
 * deactivates the object five seconds later. The isActive flag ensures this death sequence runs at
 * most once.
 */
using UnityEngine;

public class HarmlessActor : Actor
{
    [Header("Visual")]
    [SerializeField] private Transform visual;

    [Header("Death explosion")]
    [SerializeField] private GameObject deathExplosionPrefab;
    private GameObject deathExplosion;

    [Header("Debri")]
    [SerializeField] private GameObject debriPrefab;
    private GameObject debri;

    [Header("Death Sound")]
    [SerializeField] private AudioClip deathSound;

    private bool isActive = true;

    #region Properties

    public Transform Visual { get => visual; set => visual = value; }

    #endregion

    private void Start()
    {
        // Spawns the explosion under this object in case the object will be disabled
        if (deathExplosionPrefab != null)
        {
            // Spawned at the starting position; DestroyActor detaches it just before showing it.
            deathExplosion = Instantiate(deathExplosionPrefab, transform.position, Quaternion.identity, transform);
            deathExplosion.SetActive(false);
        }

        // Spawns the debri under this object in case the object will be disabled
        if (debriPrefab != null)
        {
            debri = Instantiate(debriPrefab, transform.position, Quaternion.identity, transform);
            debri.SetActive(false);
        }
    }

    public override void DestroyActor(bool spawnAOE = false)
    {
        if (isActive) // Don't execute more than once
        {
            isActive = false;

            // Spawns the explosion
            if (deathExplosion != null)
            {
                // Detaching first keeps the effect visible after DespawnObject deactivates this
                // object, and it keeps its world position.
                deathExplosion.transform.SetParent(null);
                deathExplosion.SetActive(true);
            }

            // Spawns the debri
            if (debri != null)
            {
                debri.transform.SetParent(null);
                debri.SetActive(true);
            }

            PlaySound(deathSound);

            // Disables the actor visuals
            visual.gameObject.SetActive(false);

            if (OnActorDeath != null)
            {
                OnActorDeath(this);
            }

            // Will die after 5 seconds
            Invoke("DespawnObject", 5);
        }
    }

#region FUNCTIONS

    private void PlaySound(AudioClip clip)
    {
        // With no AudioSource on this object, the death is silent rather than failing.
        if (GetComponent<AudioSource>() == null)
        {
            return;
        }

        if (clip != null)
        {
            GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }

    private void DespawnObject()
    {
        // This deactivates the object instead of destroying it, and isActive stays false, so later
        // DestroyActor calls do nothing.
        gameObject.SetActive(false);
    }

#endregion

#region COLLISION

    private void OnTriggerEnter(Collider other)
    {
        // DestroyActor is called with its default spawnAOE of false, which this override ignores.
        if (other.GetComponent<TankBehaviour>() != null)
        {
            DestroyActor();
        }
    }

#endregion
}
