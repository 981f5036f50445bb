/*
 * Each shot plays the weapon sound and one randomly chosen muzzle flash, if the list has any.
 */
using UnityEngine;

public class TV_Missiles : TankVisual
{
    public override void Shoot()
    {
        PlaySound(weaponSettings.shootSnd);

        if (muzzleFlashes.Count > 0)
            muzzleFlashes[UnityEngine.Random.Range(0, muzzleFlashes.Count)].Play();
    }
}
