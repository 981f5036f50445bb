/*
 * Fires a pooled explosive shot from the fixed spawn point along the spawn point's forward, at the
 * initial velocity times one plus movementMultiplier, then runs the base Shoot.
 */
using UnityEngine;

public class WC_Explosive : Weapon
{
	public override void Shoot (Players owner, bool networkDummy = false)
	{
		var shot = GetPoolObject<SC_Explosive>(networkDummy);
		shot.transform.position = FixedSpawnPoint;
        newdir = spawnPoint.transform.forward;
        rot = Quaternion.LookRotation(newdir);
		shot.transform.rotation = rot;
        velocity = shot.InitialVelocity;
        shot.SetVelocity(velocity+velocity*movementMultiplier);
        shot.Owner = owner;
        shot.gameObject.SetActive(true);

		base.Shoot(owner);
	}
}
