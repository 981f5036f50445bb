/*
 * Turns contacts reported through the IC_Base trigger and collision hooks into area-of-effect
 * hitpoint damage, spawned through DamageManager at the touching object's position whenever
 * DealDamage is true. Trigger enter damages once and counts the entry, stay events damage again
 * while that count is positive, and exit lowers it. Collision enter damages directly with no
 * counting. Start calls Initialize before any of this.
 */
using UnityEngine;

public class IC_Damage : IC_Base
{
    [Header("Hit Point Settings"), SerializeField]
    float impactRadius = 1.0f;

    [SerializeField]
    int hitPoints = 5;

    public bool DealDamage
    {
        get
        {
            return this.dealDamage;
        }
        set
        {
            this.dealDamage = value;
        }
    }

    bool dealDamage = true;

    /// <summary>
    /// Trigger entries minus exits. The exit check keeps it from going below zero, so stay events
    /// damage only while at least one entry has not yet exited.
    /// </summary>
    int objectsInsideTrigger;

    // Start is called before the first frame update
    void Start()
    {
        this.Initialize();
    }

    protected override void OnCustomTriggerEnter(InteractableCollider ic, Collider other)
    {
        this.objectsInsideTrigger++;
        this.Damage(other.gameObject);
    }

    protected override void OnCustomTriggerStay(InteractableCollider ic, Collider other)
    {
        // Damage repeats on every stay callback, not once per entry.
        if (this.objectsInsideTrigger > 0) this.Damage(other.gameObject);
    }

    protected override void OnCustomTriggerExit(InteractableCollider ic, Collider other)
    {
        if (this.objectsInsideTrigger > 0) this.objectsInsideTrigger--;
    }

    protected override void OnCustomCollisionEnter(InteractableCollider ic, Collision collision)
    {
        this.Damage(collision.gameObject);
    }

    private void Damage(GameObject other)
    {
        if (this.dealDamage) this.SpawnAOE(other.transform.position);
    }

    private void SpawnAOE(Vector3 pos)
    {
        // hitPoints is the damage amount and impactRadius the area radius. Players.NONE is passed
        // as the owner.
        DamageManager.Instance.SpawnAreaOfEffect(pos, Hazard.weaponID, this.hitPoints, Players.NONE, global::Damage.DamageType.HITPOINT, false, this.impactRadius, false, -1);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position, this.impactRadius);
    }
}
