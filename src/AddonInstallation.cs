/*
 * Weapon installation asset that reports the ADDON type and returns the install location chosen in
 * the inspector.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Weapons/Addon Weapon")]
public class AddonInstallation : WeaponInstallation
{
    [Header("Install Location")]
    [SerializeField] private InstallationLocationEnum installLocation;

    public override InstallationTypeEnum InstallationType()
    {
        return InstallationTypeEnum.ADDON;
    }

    public override InstallationLocationEnum InstallationLocation()
    {
        return installLocation;
    }
}
