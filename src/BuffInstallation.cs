/*
 * Weapon installation asset that reports BUFF both as its type and as its install location.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Weapons/Buff")]
public class BuffInstallation : WeaponInstallation
{
    public override InstallationTypeEnum InstallationType()
    {
        return InstallationTypeEnum.BUFF;
    }

    public override InstallationLocationEnum InstallationLocation()
    {
        return InstallationLocationEnum.BUFF;
    }
}
