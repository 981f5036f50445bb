using System;
using UnityEngine;

/// <summary>
/// Base of every installed weapon (WC_*). It keeps the settings, owner and spawn point, hands out
/// pooled shots with their ShotInfo, and raises the events TankVisual listens to.
/// </summary>
public class Weapon : MonoBehaviour
{
    [Header("Weapon")]
    [SerializeField] protected WeaponSettings weaponSettings;
    [SerializeField] protected Transform spawnPoint;

    protected Players owner = Players.NONE;
    protected TankBehaviour tankBehaviour;
    protected int weaponID;

    protected Vector3 newdir;
    protected Quaternion rot;
    protected Vector3 velocity;
    /// <summary>
    /// Share of the shot speed added for tank movement; set by WeaponSlot before each Shoot.
    /// </summary>
    protected internal float movementMultiplier;

    protected bool readyToFire;
    protected bool hasFired;
    private bool active;

    /// <summary>
    /// Height of the spawn point above the tank on install.
    /// </summary>
    private float spawnHeight;

    public Action OnActivate;
    public Action<bool> OnDeactivate;
    public Action OnShoot;
    public Action OnStopShooting;

    public Players Owner
    {
        get { return owner; }
        set { owner = value; }
    }

    public WeaponSettings WeaponSetting => weaponSettings;

    public Transform SpawnPoint => spawnPoint;

    public bool Active => active;

    public bool ReadyToFire => readyToFire;

    /// <summary>
    /// The spawn point at the height it had on install, so straight shots leave level even while
    /// the tank visual bounces.
    /// </summary>
    public Vector3 FixedSpawnPoint
    {
        get
        {
            Vector3 position = spawnPoint.position;
            position.y = tankBehaviour.transform.position.y + spawnHeight;
            return position;
        }
    }

    public virtual void Initialize(TankPropertiesContent tank, int weaponID)
    {
        this.weaponID = weaponID;
        tankBehaviour = tank.Tank;
        spawnHeight = spawnPoint.position.y - tankBehaviour.transform.position.y;
    }

    /// <summary>
    /// Shows the weapon again (TankVisual hides the object once it has shrunk) and arms it.
    /// </summary>
    public virtual void Activate()
    {
        gameObject.SetActive(true);
        hasFired = false;
        readyToFire = true;
        active = true;
        OnActivate?.Invoke();
    }

    public virtual void Deactivate(bool force = false)
    {
        active = false;
        readyToFire = false;
        OnDeactivate?.Invoke(force);
    }

    /// <summary>
    /// Subclasses place their shot first and call this last.
    /// </summary>
    public virtual void Shoot(Players owner, bool networkDummy = false)
    {
        hasFired = true;
        OnShoot?.Invoke();
    }

    public virtual void StopShooting()
    {
        OnStopShooting?.Invoke();
    }

    /// <summary>
    /// Takes a free shot from the weapon's pool. It stays inactive until the caller has placed it.
    /// </summary>
    protected T GetPoolObject<T>(bool networkDummy, bool setupShotInfo = true) where T : BaseShot
    {
        T shot = weaponSettings.shotPool.GetAvailable().GetComponent<T>();
        shot.NetworkDummy = networkDummy;

        if (setupShotInfo)
        {
            SetupShotInfo(shot);
        }

        return shot;
    }

    protected void SetupShotInfo(BaseShot shot)
    {
        new ShotInfo(shot, owner, weaponSettings.weaponFireType, weaponID, true);
    }

    /// <summary>
    /// For shots created outside the pool, e.g. Bolt entities spawned by the network scripts.
    /// </summary>
    public void SetupShotInfoExternal(BaseShot shot)
    {
        SetupShotInfo(shot);
    }

    /// <summary>
    /// Shots fired one after another count as one shot: the first call fills info, and every shot
    /// becomes one of its sub-shots.
    /// </summary>
    protected void SetupShotInfoForDelayedShots(BaseShot shot, ref bool firstShot, ShotInfo info)
    {
        if (firstShot)
        {
            firstShot = false;
            info.player = owner;
            info.weaponFireType = weaponSettings.weaponFireType;
            info.weaponID = weaponID;
        }

        info.AddSubshot(new ShotInfo(shot, owner, info.weaponFireType, info.weaponID, false));
    }
}
