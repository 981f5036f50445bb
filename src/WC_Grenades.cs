/*
 * Throws a pooled grenade from the spawn point's position along its forward. Its velocity is the
 * initial velocity plus that times movementMultiplier, so 0.2 gives 1.2 times; then the base Shoot
 * runs.
 */
using UnityEngine;

public class WC_Grenades : Weapon
{
    public override void Shoot(Players owner, bool networkDummy = false)
    {
        var shot = GetPoolObject<BaseShot>(networkDummy);
        shot.transform.position = spawnPoint.position;
        newdir = spawnPoint.forward;
        rot = Quaternion.LookRotation(newdir);
        shot.transform.rotation = rot;
        velocity = shot.InitialVelocity + shot.InitialVelocity * movementMultiplier;
        shot.SetVelocity(velocity);
        shot.Owner = owner;
        shot.gameObject.SetActive(true);

        base.Shoot(owner);
    }
}
