using UnityEngine;

/// <summary>
/// One installation of a weapon on a tank: the weapon (null for an empty add-on slot) with the ammo
/// and time left of this installation. TankShooting creates a new slot for every install.
/// </summary>
public class WeaponSlot
{
    private Weapon weapon;
    private int id;
    private float ammo;
    private float duration;

    public WeaponSlot(Weapon weapon, int id)
    {
        this.weapon = weapon;
        this.id = id;
        Reinitialize();
    }

    public int ID => id;

    public Weapon Weapon => weapon;

    /// <summary>
    /// Seconds between two shots.
    /// </summary>
    public float FireRate => weapon != null ? weapon.WeaponSetting.fireRate : Mathf.Infinity;

    /// <summary>
    /// Time left of a time-limited weapon (buffs); TankShooting counts it down.
    /// </summary>
    public float Duration
    {
        get { return duration; }
        set { duration = value; }
    }

    /// <summary>
    /// How long the spent weapon stays before the initial weapon returns.
    /// </summary>
    public float DeactivationDelay => weapon != null ? weapon.WeaponSetting.uninstallDuration : 0f;

    public bool AllowNewInstallationDuringUse => weapon == null || weapon.WeaponSetting.allowNewInstallationDuringUse;

    public void Activate()
    {
        if (weapon != null)
        {
            weapon.Activate();
        }
    }

    public void Deactivate(bool hardReset)
    {
        if (weapon != null)
        {
            weapon.Deactivate(hardReset);
        }
    }

    /// <summary>
    /// Refills ammo and time, e.g. when the same buff is picked up again.
    /// </summary>
    public void Reinitialize()
    {
        if (weapon != null)
        {
            ammo = weapon.WeaponSetting.ammo;
            duration = weapon.WeaponSetting.duration;
        }
    }

    public bool IsEmpty()
    {
        return ammo <= 0;
    }

    /// <summary>
    /// Fires the weapon if it is armed and has ammo, or time left for a buff, and uses one ammo.
    /// velocityMultiplier is the share of shot speed the tank's movement adds.
    /// </summary>
    public void Shoot(Players owner, float velocityMultiplier, bool networkDummy)
    {
        if (weapon == null || !weapon.ReadyToFire || IsEmpty() && duration <= 0)
        {
            return;
        }

        weapon.movementMultiplier = velocityMultiplier;
        weapon.Shoot(owner, networkDummy);
        ammo--;
    }
}
