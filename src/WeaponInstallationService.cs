using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds a weapon installation by its weaponID, so a weapon can travel over the network as a
/// number. Initialize loads every WeaponInstallation asset.
/// </summary>
public class WeaponInstallationService : MonoBehaviour
{
    private static Dictionary<int, WeaponInstallation> weaponInstallations = new Dictionary<int, WeaponInstallation>();

    public void Initialize()
    {
        weaponInstallations.Clear();

        foreach (WeaponInstallation weaponInstallation in Resources.LoadAll<WeaponInstallation>(AssetPathsUtil.weaponInstallations))
        {
            weaponInstallations[weaponInstallation.weaponID] = weaponInstallation;
        }
    }

    public static WeaponInstallation GetWeaponInstallationByName(int weaponID)
    {
        weaponInstallations.TryGetValue(weaponID, out WeaponInstallation weaponInstallation);
        return weaponInstallation;
    }
}
