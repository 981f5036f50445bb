/*
 * Fires one pooled shot from the spawn point along its forward direction, with backward raycasting
 * off and speed raised by movementMultiplier times the shot's initial velocity.
 */
using UnityEngine;

public class WC_Krokogator : Weapon
{
    public override void Shoot(Players owner, bool networkDummy = false)
    {
        BaseShot shot = GetPoolObject<BaseShot>(networkDummy);
        shot.transform.position = spawnPoint.position;

        newdir = spawnPoint.forward;

        rot = Quaternion.LookRotation(newdir);

        shot.transform.rotation = rot;

        velocity = shot.InitialVelocity;

        shot.SetVelocity(velocity + (velocity * movementMultiplier));
        shot.ToggleRaycastBackwards(false);
        shot.Owner = owner;
        shot.gameObject.SetActive(true);

        base.Shoot(owner);
    }
}
