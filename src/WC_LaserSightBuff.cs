/*
 * Spawns no shots itself. On initialization it parents itself to the tank turret at zero local
 * offset and rotation, so it moves and turns with the turret, and it leaves activation,
 * deactivation and shooting to the base weapon.
 */
using UnityEngine;

public class WC_LaserSightBuff : Weapon
{
    private Transform tankTurret;

    public override void Initialize(TankPropertiesContent tankProperties, int weaponID)
    {
        base.Initialize(tankProperties, weaponID);

        //Set the laser sight to the tank turret so we can cascade movement/rotation
        tankTurret = tankProperties.Tank.TankTurret;
        transform.SetParent(tankTurret);
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;
    }
    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate(bool force = false)
    {
        base.Deactivate(force);
    }

    public override void Shoot(Players player, bool networkDummy = false)
    {
        base.Shoot(player, networkDummy);
    }
}
