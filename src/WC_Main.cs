/*
 * Fires one pooled shot from the fixed spawn point along the spawn point's forward direction,
 * adding movementMultiplier times the initial velocity; with no shot pool configured only the base
 * Shoot runs.
 */
using UnityEngine;

public class WC_Main : Weapon
{
    public override void Shoot(Players owner, bool networkDummy = false)
    {        
       if(weaponSettings.shotPool != null)
       {
           var shot = GetPoolObject<SC_Main>(networkDummy);
           shot.transform.position = FixedSpawnPoint;

            newdir = spawnPoint.transform.forward;

            rot = Quaternion.LookRotation(newdir);

            shot.transform.rotation = rot;

            velocity = shot.InitialVelocity;

            shot.SetVelocity(velocity + (velocity * movementMultiplier));
            shot.Owner = owner;
            shot.gameObject.SetActive(true);
       }

        base.Shoot(owner);
    }
}
