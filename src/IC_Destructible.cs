/*
 * Makes an object breakable. Any trigger, collision or external-trigger contact goes to
 * HandleInteraction, which ends an incoming projectile unless it is piercing, shows pooled debris,
 * hides the object and raises OnDestructed. Start fills a pool of maxDebrisInstances inactive
 * debris copies, and GetAvailableDebris hands them out by index through lastUsedDebris. Recyclable
 * objects deactivate their whole GameObject. When they are enabled again, OnEnable resets the
 * rigidbody and scales down the next piece once the pool is full. Non-recyclable objects only hide
 * the visual and turn off the collider.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(IC_Particle))]
public class IC_Destructible : IC_Base
{
    [Header("Visual and debris")]
    [SerializeField]
    Transform visual;

    [SerializeField]
    GameObject debrisPrefab;
    [SerializeField]
    private bool debrisInheritScale;

    [Header("Respawning")]
    [SerializeField]
    private bool recyclable;
    [SerializeField]
    int maxDebrisInstances = 3;

    
    List<Transform> debris = new List<Transform>();
    Rigidbody rbody;
    /// <summary>
    /// Index of the next pooled debris piece. Only SpawnRecyclableDebris advances it, and
    /// GetAvailableDebris wraps it back to 0.
    /// </summary>
    int lastUsedDebris;

    /// <summary>
    /// Set by Start after Initialize, and OnEnable checks it to know whether Start has run.
    /// </summary>
    private bool initialized;

    public System.Action<GameObject> OnDestructed;

    // Start is called before the first frame update
    void Start()
    {
        if (!this.initialized)
        {
            this.Initialize();
            this.initialized = true;
        }

        // Falls back to a child named "Visual" when nothing was assigned in the inspector.
        if (visual == null) visual = this.transform.Find("Visual");

        this.rbody = GetComponent<Rigidbody>();
        if (debrisPrefab != null)
        {
            for (int i = 0; i < this.maxDebrisInstances; i++)
            {
                // Debris is parented to this object's parent rather than to this object. A
                // recyclable object deactivates its own GameObject, which would otherwise hide its
                // debris too.
                GameObject inst = Instantiate(this.debrisPrefab, this.transform.position, Quaternion.identity, this.transform.parent);
                inst.SetActive(false);
                this.debris.Add(inst.transform);
            }
        }
    }

    private void OnEnable()
    {
        // On first activation OnEnable runs before Start, so this skips the reset until Start has
        // run. After that it runs on every re-enable.
        if (!this.initialized) return;

        if (this.rbody != null)
        {
            // Clears motion left over from before the object was disabled.
            this.rbody.velocity = Vector3.zero;
            this.rbody.angularVelocity = Vector3.zero;
        }

        if (this.debrisPrefab != null)
        {
            DebrisScale ds = this.GetAvailableDebris().GetComponent<DebrisScale>();

            // Example with maxDebrisInstances 3: when all three pieces are active, the piece at
            // lastUsedDebris is scaled down, because that is the one the next destruction will
            // reuse.
            if(this.NumOfDebrisSpawned() >= this.maxDebrisInstances)
            {
                ds.ScaleDown();
            }
        }
    }

    protected override void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
        if (other != null)
        {
            HandleInteraction(other.gameObject);
        }
    }

    protected override void OnCustomCollisionEnter(InteractableCollider ic, Collision collision)
    {
        if (collision != null)
        {
            HandleInteraction(collision.gameObject);
        }
    }

    protected override void OnExternalTrigger(InteractableCollider ic, GameObject gameObject)
    {
        HandleInteraction(gameObject);
    }

    private void HandleInteraction(GameObject other)
    {
        // Only objects on the projectile layer are ended here. Destruction below happens for any
        // contact.
        if (other.gameObject.layer == TagsAndLayersUtil.projectileLayer)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            {
                Debug.Log("Destructabe OnTriggerEnter: " + other.name);
            }
            

            // Controlled missiles end through their own destroy event. Piercing shots pass through
            // untouched, and every other projectile is destroyed at its current position.
            if (other.name.Contains(TagsAndLayersUtil.controlled))
            {
                other.GetComponent<SC_ControlledMissileBehaviour>().InvokeDestroyMissileEvent();
            }
            else if (!other.name.Contains(TagsAndLayersUtil.piercing)) 
            {
                other.GetComponent<BaseShot>().DestroyShot(other.transform.position);
            }
        }

        if (this.debrisPrefab != null && recyclable) 
        {
            this.SpawnRecyclableDebris();
        }
        else if(this.debrisPrefab != null)
        {
            this.SpawnDebris();
        }

        // Deactivating the whole GameObject is what lets OnEnable run again when the object is
        // re-enabled.
        if(recyclable)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            this.visual.gameObject.SetActive(false);
            this.interactableCollider.ToggleCollider(false);
        }

        // Listeners receive the object that caused the destruction, or this object itself when
        // ForceDestroy was used.
        this.OnDestructed?.Invoke(other);
    }

    private void SpawnDebris()
    {
        GameObject debri = this.GetAvailableDebris().gameObject;
        debri.transform.position = this.transform.position;
        debri.transform.rotation = this.transform.rotation;
        if (this.debrisInheritScale)
        {
            debri.transform.localScale = this.transform.localScale;
        }
        debri.SetActive(true);
    }

    private void SpawnRecyclableDebris()
    {
        DebrisScale debri = this.GetAvailableDebris().GetComponent<DebrisScale>();
        // Adds DebrisScale at runtime when the debris prefab has none.
        if (debri == null)
        {
            debri = this.GetAvailableDebris().gameObject.AddComponent<DebrisScale>();
        }

        // Advanced after the piece is fetched, so with 3 pieces successive calls use 0, 1, 2, 0.
        this.lastUsedDebris++;
        debri.transform.position = this.transform.position;
        debri.transform.rotation = this.transform.rotation;
        if (this.debrisInheritScale)
        {
            debri.transform.localScale = this.transform.localScale;
        }
        debri.gameObject.SetActive(true);

        if (debri != null)
        {
            debri.ScaleUp();
        }
    }

    public void ForceDestroy()
    {
        // Uses this object as the source, so the projectile branch runs only if this object itself
        // is on the projectile layer.
        this.HandleInteraction(this.gameObject);
    }

    public void Enable()
    {
        if (!this.initialized) this.Initialize();
        this.visual.gameObject.SetActive(true);
        this.interactableCollider.ToggleCollider(true);
    }

    public void Disable()
    {
        if (!this.initialized) this.Initialize();
        this.visual.gameObject.SetActive(false);
        this.interactableCollider.ToggleCollider(false);
    }

    /// <summary>
    /// Counts pool pieces active in the hierarchy, that is, pieces currently shown.
    /// </summary>
    int NumOfDebrisSpawned()
    {
        int amount = 0;
        foreach (Transform t in this.debris)
        {
            if (t.gameObject.activeInHierarchy) amount++;
        }

        return amount;
    }

    Transform GetAvailableDebris()
    {
        // Wraps the index before reading, so with 3 pieces an index of 3 becomes 0.
        if (this.lastUsedDebris >= this.maxDebrisInstances) this.lastUsedDebris = 0;
        return this.debris[this.lastUsedDebris];
    }
}
