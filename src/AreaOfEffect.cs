/*
 * Applies a single blast at the object's position. Blow uses Bolt's lag-compensated sphere overlap
 * to damage each hit actor's body once, and records hitpoint hits as ImpactData entries. It then
 * pushes nearby Unity rigidbodies with an explosion force and returns the list held by impactData.
 * Update deactivates the object on the second Update after Blow, because Blow clears destroyThis
 * and the first Update only sets it again.
 */
using System.Collections.Generic;
using UnityEngine;
using Bolt;
using Bolt.LagCompensation;
using System;

public class AreaOfEffect : MonoBehaviour {

    public ImpactData impactData = new ImpactData();

    [SerializeField] private LayerMask collisionMask;
    [SerializeField] private LayerMask explosionMask;

    /// <summary>
    /// Fixed buffer for OverlapSphereNonAlloc; if more than 32 colliders overlap, the extra ones
    /// get no explosion force.
    /// </summary>
    Collider[] collidedRigidbodies = new Collider[32];

    private SphereCollider impactCollider;
    private bool destroyThis;
    private bool initialized;
    private Rigidbody collidedRigidbody;

    /// <summary>
    /// Explodes at the position of the owning gameobject, damaging all affected
    /// shot instances and players affecting the players HP.
    /// </summary>
    public List<ImpactData.SingleData> Blow(int hitPoints, Players attacker, int weaponID, Damage.DamageType damageType, bool dealDamageToAttacker, float radius = 1, bool networkDummy = false, int frame = -1) {

        TanknarokProfiler.BeginSample("AreaOfEffect.Blow() - sample");

        // Cleared before the Bolt check, so the early return below hands back an emptied list
        // rather than the previous blast's entries.
        impactData.Clear();

        if (!BoltNetwork.IsRunning) {
            // Callers get the emptied list when Bolt is not running.
            return impactData.data; // Sandbox fix
        }

        if(attacker != Players.NONE){
            // The blast object takes the attacker's name as its tag; with Players.NONE the tag
            // from an earlier use stays.
            gameObject.tag = attacker.ToString();
        }

        if(!networkDummy){
            BoltPhysicsHits hits;
            // A frame of -1 queries the current hitbox state; any other value asks Bolt for the
            // hitboxes as they were at that frame.
            if(frame != -1){
                hits = BoltNetwork.OverlapSphereAll(transform.position, radius, frame);
            }else{
                hits = BoltNetwork.OverlapSphereAll(transform.position, radius);
            }

            // One body can own several hitboxes in the overlap result, so bodies are tracked to
            // damage each at most once per blast.
            List<GameObject> alreadyDamagedObjects = new List<GameObject>();
            for (int i = 0; i < hits.count; i++) {

                BoltPhysicsHit hit = hits[i];
                if(!alreadyDamagedObjects.Contains(hit.body.gameObject)){
                    
                    bool success = true;
                    // A hit without an Actor, or with a null hitbox, throws here; success stays
                    // false and the body is not recorded, so another hitbox of the same body is
                    // tried again.
                    try {
                        Damage damage = new Damage(hitPoints, attacker, weaponID, damageType, (hits[i].hitbox.transform.position - transform.position));

                        Actor actor = hits[i].body.GetComponent<Actor>();
                        if (actor.IsVulnerable()) {

                            // This continue skips recording the body, so every hitbox of the
                            // attacker is rechecked and skipped the same way.
                            if (actor.Player == attacker && !dealDamageToAttacker) {
                                continue;
                            }

                            bool targetDowned = actor.Damage(damage);

                            // Only HITPOINT damage produces an impact entry, with the attacker,
                            // the target's tag and whether the target went down.
                            if (damageType == Damage.DamageType.HITPOINT) {
                                
                                if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL)){
                                    UnityEngine.Debug.Log("<color=red>" + attacker + " deal " + hitPoints + " damage to " + hits[i].body.gameObject.tag + "</color>");
                                }

                                // Tankquest stats collection
                                ImpactData.SingleData dataEntry = new ImpactData.SingleData(attacker, hits[i].body.gameObject.tag, targetDowned, hitPoints);
                                impactData.Add(dataEntry);
                            }
                        }

                    } catch (NullReferenceException) {
                        success = false;
                    }

                    if(success){
                        alreadyDamagedObjects.Add(hit.body.gameObject);
                    }
                }
                
            }
        }

        if(impactCollider == null){
            impactCollider = GetComponent<SphereCollider>();
        }

        // Keeps the object's sphere collider the same size as the blast.
        impactCollider.radius = radius;

        // Plain Unity physics with no layer mask, separate from the Bolt hitbox query above.
        int collided = Physics.OverlapSphereNonAlloc(transform.position, radius, collidedRigidbodies);
        for (int i = 0; i < collided; i++) {
            // A collider without a Rigidbody ends in one of the caught exceptions and simply gets
            // no force.
            try{

                collidedRigidbody = collidedRigidbodies[i].GetComponent<Rigidbody>();
                collidedRigidbody.AddExplosionForce(1000, transform.position, radius);

            } catch (NullReferenceException) {
            } catch (MissingComponentException) {
            }
        }

        // With destroyThis false, the next Update only arms the flag, and the object is
        // deactivated one Update later.
        destroyThis = false;
        TanknarokProfiler.EndSample();
        return impactData.data;
    }

    private void Update() {

        // This happens in the next Update after deactivation
        if (destroyThis) {
            gameObject.SetActive(false);
        }

        // Set destroy this to true, so that the next Update will deactivate this gameobject
        destroyThis = true;
    }

}
