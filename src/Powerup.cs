/*
 * Drives a pickup that scales in when enabled, can optionally shrink and report despawn after a
 * time limit, and on the server hands its weapon to a tank that touches it. Initialize must run
 * before the first enable: it caches the mesh filter, sets the weapon and mesh, and deactivates
 * the object. Outcomes are reported through four callbacks. A pickup also sends a reliable ordered
 * event to all clients carrying the spawner's id and the current seed.
 */
using UnityEngine;
using Bolt;
using System.Collections;

// Placed on colliderboxes located above powerup boxes spawns
[RequireComponent(typeof(MeshFilter))]
public class Powerup : MonoBehaviour
{
    public System.Action OnPowerupPickedUp = null;
    public System.Action OnPowerupDestroy = null;
    public System.Action OnPowerupDespawned = null;
    public System.Action OnPowerupDenied = null;

    private Transform activePowerup;
    private MeshFilter powerupMeshFilter;
    private WeaponInstallation powerup;

    private Vector3 originScale;

    /// <summary>
    /// The seed is set from outside and sent with the pickup event.
    /// </summary>
    private int currentSeed;
    public int CurrentSeed
    {
        get => currentSeed;
        set => currentSeed = value;
    }

    [SerializeField] private AnimationCurveVariable animationCurve = default;

    [Header("Despawning")]
    [SerializeField] private bool despawnAfterTime = false;
    [SerializeField] private float currentTime = 0f;
    [SerializeField] private float timeToDespawn = 20f;
    [SerializeField] private float spawnTime = default;
    [SerializeField] private float despawnTime = default;
    private float difference = 0f;
    private bool initialized = false;

    void FixedUpdate()
    {
        // Seconds remaining before despawn, computed before this step's increment.
        difference = timeToDespawn - currentTime;

        if (despawnAfterTime)
        {
            if (difference < despawnTime)
            {
                // t rises from 0 to 1 over the last despawnTime seconds. With timeToDespawn 20 and
                // despawnTime 2, at currentTime 19 the difference is 1 and t is 0.5.
                float t = 1f - (difference / despawnTime);
                float scale = animationCurve.Variable.Evaluate(t);
                transform.localScale = originScale * scale;
            }

            // Fires again every fixed step while the object stays enabled past the limit, until
            // something disables it or resets currentTime.
            if (currentTime > timeToDespawn)
            {
                OnPowerupDespawned.Invoke();
            }

            // The timer only advances while despawnAfterTime is set; UpdateVisual resets it to
            // zero.
            currentTime += Time.fixedDeltaTime;
        }
    }

    // Runs on Awake from PowerUpSpawn for all powerups. This is a failsafe against the object being disabled on init
    public void Initialize(PowerupSpawnerElement powerup)
    {
        originScale = Vector3.one;
        powerupMeshFilter = GetComponent<MeshFilter>();
        SetPowerupType(powerup);
        initialized = true;
        // Deactivating after setting initialized means the next enable plays the spawn animation.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // The flag keeps the animation from running on any enable that happens before Initialize.
        if(initialized)
            StartCoroutine(SpawnAnim());
    }

    private IEnumerator SpawnAnim()
    {
        float timer = 0f;
        while (timer < spawnTime)
        {
            // delta runs from 1 down toward 0 as the timer goes from 0 to spawnTime. No final
            // scale is set after the loop, so the last evaluated delta stays in place.
            float delta = 1f - (timer / spawnTime);
            transform.localScale = originScale * animationCurve.Variable.Evaluate(delta);
            timer += Time.deltaTime;
            yield return null;
        }
    }

    public void SetPowerupType(PowerupSpawnerElement powerupSpawnerElement)
    {
        powerup = powerupSpawnerElement.weapon;
        UpdateVisual(powerupSpawnerElement.powerupVisual);
    }

    public void UpdateVisual(Mesh mesh)
    {
        powerupMeshFilter.mesh = mesh;
        // Resetting the despawn timer gives a new visual the full lifetime.
        currentTime = 0f;
    }

    // Runs on all clients but only the server has authority to change the weapon + update all clients
    void OnTriggerEnter(Collider other)
    {
        if (BoltNetwork.IsServer)
        {
            try
            {
                // A collider without TankShooting throws NullReferenceException here, and the
                // catch below swallows it, so non-tank colliders are ignored.
                if (other.GetComponent<TankShooting>().SetWeapon(powerup, true, false))
                {
                    // Notify all clients the powerup has been destroyed
                    if (OnPowerupPickedUp != null)
                    {
                        // The event is sent only when OnPowerupPickedUp has a subscriber.
                        PowerupPickupEvent evnt = PowerupPickupEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
                        evnt.ID = GetComponentInParent<PowerupSpawn>().PowerupID;
                        evnt.Seed = CurrentSeed;
                        evnt.Send();
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.POWERUP))
                        {
                            Debug.Log("---POWERUP PICKED UP (POWERUP)");
                        }
                        OnPowerupPickedUp();
                    }
                    // Disable the powerup object, hiding it from all clients and allowing the spawner to activate it again
                    gameObject.SetActive(false);
                }
                else
                {
                        // Full stack, let the powerup jump for feedback
                    OnPowerupDenied();
                    // If OnPowerupDenied has no subscriber, the call above throws and is caught,
                    // so Jump does not run.
                    GetComponentInChildren<PowerupVisual>().Jump();
                }
            }
            catch (System.NullReferenceException)
            { }
        }
    }
}
