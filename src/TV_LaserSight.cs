/*
 * Ties a laser sight line to the tank visual. Its duration comes from the weapon settings at
 * Initialize, and it is shown and hidden right after the base Activate and Deactivate.
 */
using UnityEngine;

public class TV_LaserSight : TankVisual
{
    [Header("Laser Sight Spesific")]
    [SerializeField] private WC_LaserSightLine laserSight;

    public override void Initialize()
    {
        base.Initialize();

        laserSight.SetDuration(weaponSettings.duration);
    }

    public override void Activate()
    {
        base.Activate();
        laserSight.Activate();
    }

    public override void Deactivate(bool hardReset = false)
    {
        base.Deactivate(hardReset);
        laserSight.Deactivate();
    }
}
