/*
 * Spawns pooled area-of-effect blasts through one shared instance. Initialize must run first so
 * Instance is set. SpawnAreaOfEffect then takes a pooled object, places it at the impact point and
 * lets its Blow method report who was hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageManager : MonoBehaviour
{
    public static DamageManager Instance;

    [SerializeField]
    private ObjectPool aoePool;

    private List<ImpactData.SingleData> impactDataTemp = new List<ImpactData.SingleData>();

    public void Initialize()
    {
        Instance = this;
    }

    public List<ImpactData.SingleData> SpawnAreaOfEffect(Vector3 impactPoint, int weaponID, int damage, Players attacker, Damage.DamageType damageType, bool dealDamageToAttacker, float radius = 1f, bool networkDummy = false, int frame = -1)
    {
        var go = aoePool.GetAvailable().GetComponent<AreaOfEffect>();
        go.gameObject.SetActive(true);
        go.transform.position = impactPoint;

        impactDataTemp.Clear();
        // The list Blow returns replaces the cached field and is handed straight to the caller.
        impactDataTemp = go.Blow(damage, attacker, weaponID, damageType, dealDamageToAttacker, radius, networkDummy, frame);
        return impactDataTemp;
    }
}
