/*
 * Describes a weapon part as an asset and builds it onto a tank. Install spawns the prefab as a
 * child of the given transform and paints every TankPartMesh in it with the tank's player
 * material. It then initializes the prefab's TankVisual and gives the Weapon its owner, the tank
 * and weaponID. By default the virtual type and location getters return the serialized fields.
 */
using UnityEngine;

public class WeaponInstallation : ScriptableObject
{
    public enum InstallationTypeEnum
    {
        BARREL,
        ADDON,
        BUFF,
        SUPERBARREL,
        SUPERADDON,
        NONE
    }
    public enum InstallationLocationEnum
    {
        TURRET,
        HULL,
        BUFF
    }
    public int weaponID;
    public InstallationTypeEnum installationType = InstallationTypeEnum.NONE;
    public InstallationLocationEnum installationLocation;
    [HeaderAttribute("Name")]
    public string weaponName = "New Weapon";
    [HeaderAttribute("Key")]
    public string weaponKey = "Key";
    [HeaderAttribute("Weapon Prefab")]
    public GameObject weaponPrefab;

    public Weapon Install(Transform transform, TankPropertiesContent tank)
    {
        // Without a prefab nothing is spawned and null is returned, so callers must handle a
        // missing weapon.
        if (weaponPrefab == null)
        {
            return null;
        }

        GameObject weaponObj = Instantiate(weaponPrefab, transform.position, transform.rotation, transform);
        TankPartMesh[] meshes = weaponObj.GetComponentsInChildren<TankPartMesh>();

        foreach (TankPartMesh mesh in meshes)
        {
            mesh.SetMaterial(tank.PlayerMaterial);
        }

        weaponObj.GetComponent<TankVisual>().Initialize();

        Weapon weapon = weaponObj.GetComponent<Weapon>();
        weapon.Owner = tank.Player;
        weapon.Initialize(tank, weaponID);
        return weapon;
    }

    public virtual InstallationTypeEnum InstallationType()
    {
        return installationType;
    }

    public virtual InstallationLocationEnum InstallationLocation()
    {
        return installationLocation;
    }
}
