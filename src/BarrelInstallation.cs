/*
 * Weapon installation asset that always reports the BARREL type at the TURRET location.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Weapons/Barrel Weapon")]
public class BarrelInstallation : WeaponInstallation
{
    public override InstallationTypeEnum InstallationType()
    {
        return InstallationTypeEnum.BARREL;
    }

    public override InstallationLocationEnum InstallationLocation()
    {
        return InstallationLocationEnum.TURRET;
    }
}
