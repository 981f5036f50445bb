/*
 * Groups the settings, installation, powerup element, prefabs and object pool for one weapon into
 * a single asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponMaster", menuName = "Weapon Master", order = 1)]
public class WeaponMaster : ScriptableObject
{
    public WeaponSettings settings;
    public WeaponInstallation installation;
    public PowerupSpawnerElement powerupElement;
    public GameObject prefab;
    public GameObject shotPrefab;
    public ObjectPool pool;

    public WeaponMaster(string str)
    {
        name = str;
    }
}
