/*
 * Launches a pooled shot from the fixed spawn point along the spawn point's forward, ending with
 * its initial velocity scaled by one plus movementMultiplier.
 */
using UnityEngine;

public class WC_BioRifle : Weapon
{
	public override void Shoot(Players owner, bool networkDummy = false)
	{
		BaseShot shot = GetPoolObject<BaseShot>(networkDummy);
		shot.transform.position = FixedSpawnPoint;
		var rot = Quaternion.LookRotation(spawnPoint.transform.forward);
		shot.transform.rotation = rot;

		Vector3 inherited = shot.InitialVelocity;
		shot.SetVelocity(inherited);
        shot.SetVelocity(inherited + inherited * movementMultiplier);

		shot.Owner = owner;
		shot.gameObject.SetActive(true);
		base.Shoot(owner);
	}
}
