/*
 * Stores a tank's weapons by name so that other code can look one up.
 */
using UnityEngine;
using System.Collections.Generic;

using Bolt;


public class TankWeapons : MonoBehaviour
{
    [Header("Tank Weapons")]
    private Dictionary<string, Weapon> weapons = new Dictionary<string, Weapon>();

    /// <summary>
    /// The first weapon added under a name wins; later adds with the same name are ignored.
    /// </summary>
    public void AddWeapon(string weaponName, Weapon weapon)
    {
        if (!weapons.ContainsKey(weaponName))
        {
            weapons.Add(weaponName, weapon);
        }
    }

    /// <summary>
    /// Returns null when no weapon is stored under the name.
    /// </summary>
    public Weapon GetWeapon(string weaponName)
    {
        Weapon weaponToReturn = null;
        weapons.TryGetValue(weaponName, out weaponToReturn);
        return weaponToReturn;

    }
}
