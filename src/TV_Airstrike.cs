/*
 * Airstrike tank visual that leaves the base shooting and deactivation behaviour unchanged.
 */
using UnityEngine;

public class TV_Airstrike : TankVisual
{
    public override void Shoot()
	{
		base.Shoot();
    }

    public override void Deactivate(bool hardReset = false)
    {
        base.Deactivate(hardReset);
    }
}
