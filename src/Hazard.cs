/*
 * Base for hazards that deal area damage: DealDamage spawns an area of effect of impactRadius at a
 * point, with hitPoints damage credited to owner.
 */
using UnityEngine;

public class Hazard : MonoBehaviour
{
    protected Rigidbody rbody;

    [Header("Damage")]
    [SerializeField] protected int hitPoints = 1;
    [SerializeField] protected Players owner = Players.NONE;

    [SerializeField] protected float impactRadius = 1;

    /// <summary>
    /// One weapon id shared by all hazard damage.
    /// </summary>
    public static int weaponID = 99;

    protected virtual void Start()
    {
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
    }

    protected void DealDamage(Vector3 hitPoint)
    {
        // Any NullReferenceException from the call is swallowed, so that hit deals no damage.
        try
        {
            DamageManager.Instance.SpawnAreaOfEffect(hitPoint, weaponID, hitPoints, owner, Damage.DamageType.HITPOINT, false, impactRadius);
        }
        catch (System.NullReferenceException)
        {
        }
    }
}
