using UnityEngine;

/// <summary>
/// A projectile shot asked for online, held back by the ping-based delay before it is fired
/// locally. LocalPlayerInput pools and reuses these.
/// </summary>
public class ShootEvent
{
    public enum WeaponToShoot
    {
        BARREL,
        ADDON
    }

    public WeaponToShoot weaponToShoot;

    private int weaponID;
    private float shotDelayMS;
    private Quaternion rotationAtFire;

    public int WeaponID => weaponID;

    /// <summary>
    /// Turret rotation when the shot was asked for, so the delayed shot leaves the same way.
    /// </summary>
    public Quaternion RotationAtFire => rotationAtFire;

    public void Initialize(WeaponToShoot weaponToShoot, int weaponID, float delayMS, Quaternion rotationAtFire)
    {
        this.weaponToShoot = weaponToShoot;
        this.weaponID = weaponID;
        shotDelayMS = delayMS;
        this.rotationAtFire = rotationAtFire;
    }

    /// <summary>
    /// Counts one simulated step off the delay and returns what is left; below zero the shot is
    /// due.
    /// </summary>
    public float DecreaseShotDelay()
    {
        shotDelayMS -= Time.fixedDeltaTime * 1000f;
        return shotDelayMS;
    }
}
