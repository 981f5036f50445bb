/*
 * Fires one pooled laser shot from the fixed spawn point along the spawn point's forward direction
 * at its plain initial velocity, not scaled by movement; without a shot pool only the base Shoot
 * runs.
 */
using UnityEngine;

public class WC_Laser : Weapon
{
    public override void Shoot(Players owner, bool networkDummy = false)
    {
        if(weaponSettings.shotPool != null)
        {
            var shot = GetPoolObject<SC_Laser>(networkDummy);
            shot.transform.position = FixedSpawnPoint;

            newdir = spawnPoint.transform.forward;

            rot = Quaternion.LookRotation(newdir);

            shot.transform.rotation = rot;

            velocity = shot.InitialVelocity;

            shot.SetVelocity(velocity);
            shot.Owner = owner;
            shot.gameObject.SetActive(true);
        }

        base.Shoot(owner);
    }
}
