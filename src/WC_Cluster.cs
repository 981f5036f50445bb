/*
 * Fires a pooled shot from the spawn point's position, not FixedSpawnPoint, along its forward, at
 * the initial velocity times one plus movementMultiplier.
 */
using UnityEngine;

public class WC_Cluster : Weapon
{
	public override void Shoot(Players player, bool networkDummy = false)
	{
		BaseShot shot = GetPoolObject<BaseShot>(networkDummy);
		shot.transform.position = spawnPoint.position;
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
