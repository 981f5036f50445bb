/*
 * Shooting plays the weapon sound and starts only the muzzle flashes that are not already playing,
 * without calling the base Shoot.
 */
using UnityEngine;

public class TV_Laser : TankVisual
{
    public override void Shoot()
    {
        PlaySound(weaponSettings.shootSnd);

        foreach (var item in muzzleFlashes)
            if (!item.isPlaying)
                item.Play();
    }
}
