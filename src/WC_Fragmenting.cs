/*
 * Fires a pooled shot from the fixed spawn point, facing the spawn point's forward, with its
 * velocity scaled by one plus movementMultiplier; its Owner comes from the inherited owner field.
 */
using UnityEngine;

public class WC_Fragmenting : Weapon
{
    public override void Shoot (Players player, bool networkDummy = false)
	{
		var shot = GetPoolObject<BaseShot>(networkDummy);
        shot.transform.position = FixedSpawnPoint;
		newdir = spawnPoint.forward;
		rot = Quaternion.LookRotation(newdir);
		shot.transform.rotation = rot;
        velocity = shot.InitialVelocity;
        shot.SetVelocity(velocity+velocity*movementMultiplier);
        shot.Owner = owner;
        shot.gameObject.SetActive(true);
		
        base.Shoot(owner);
	}
}
