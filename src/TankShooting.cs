/*
 * Runs one tank's weapons: a current barrel slot, a current addon slot, a list of timed buffs, and
 * dictionaries of displaced barrel and addon slots keyed by weapon ID that can still be fired.
 * Initialize must run first: it gets the sibling components, installs the initial weapons, records
 * the turret's rest position and subscribes to the tank's reset event. Installing goes SetWeapon,
 * then CanBeInstalled, then InstallWeapon, which reuses or creates the Weapon through TankWeapons
 * and passes it on by installation type. Shots are gated by cooldown timers advanced in
 * FixedUpdate. An emptied weapon starts a delayed reset, which Update counts down before
 * reinstalling the initial weapon.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TankBehaviour))]
[RequireComponent(typeof(TankWeapons))]
public class TankShooting : MonoBehaviour
{
    public Players Owner { get; set; }
    private Rewired.Player rewiredPlayer;
    float barrelShotFireRate = 0.5f;
    float addonShotFireRate = 0.5f;
    float barrelWeaponAmmo = float.PositiveInfinity;
    float addonAmmo = 0f;
    float barrelWeaponDuration = float.PositiveInfinity;
    /// <summary>
    /// Seconds since the last barrel and addon shot. They are set to 0 on firing and compared with
    /// a slot's FireRate.
    /// </summary>
    float barrelShotTimer = 0;
    float addonShotTimer = 0;


    [Header("Initial Weapons")]
    [SerializeField]
    WeaponInstallation initialBarrelWeapon;
    [SerializeField]
    WeaponInstallation initialAddonWeapon;

    [Header("Installation Location")]
    [SerializeField]
    Transform turretInstallationParent;
    [SerializeField]
    Transform hullInstallationParent;
    [SerializeField]
    Transform buffInstallationParent;
    WeaponSlot currentBarrelWeapon;
    WeaponSlot currentAddonWeapon;
    /// <summary>
    /// Active buffs. Update fires each buff every frame and removes it when its Duration reaches 0.
    /// </summary>
    List<WeaponSlot> buffStack = new List<WeaponSlot>();
    /// <summary>
    /// Slots displaced by a newer install, keyed by WeaponSlot.ID. An existing entry is removed
    /// before Add because Dictionary.Add throws on a duplicate key, so each ID holds only the
    /// latest slot.
    /// </summary>
    Dictionary<int, WeaponSlot> previousBarrelWeapons = new Dictionary<int, WeaponSlot>();
    Dictionary<int, WeaponSlot> previousAddonWeapons = new Dictionary<int, WeaponSlot>();

    /// <summary>
    /// Recomputed from tank movement for local barrel shots. Network dummy shots keep whatever
    /// value is already here.
    /// </summary>
    public float ShotVelocityMultiplier { get; set; }

    public WeaponSlot CurrentAddonWeapon { get { return currentAddonWeapon; } }
    public WeaponSlot CurrentBarrelWeapon { get { return currentBarrelWeapon; } }
    public WeaponInstallation InitialBarrelWeapon { get { return initialBarrelWeapon; } }
    public WeaponInstallation InitialAddonWeapon { get { return initialAddonWeapon; } }

    [Header("Recoil Animation")]
    [SerializeField]
    AnimationCurveVariable defaultTurretRecoilStyle;
    AnimationCurve turretRecoilStyle;

    [SerializeField]
    private Transform turret;
    /// <summary>
    /// Time into the recoil animation, capped at turretRecoilDuration. At the cap the curve is
    /// evaluated at its end, so the turret rests there.
    /// </summary>
    private float turretAnimationTimer;
    [SerializeField]
    private float turretRecoilDuration;
    private Vector3 turretDefaultPosition;
    public Transform Turret
    {
        get { return turret; }
    }


    TankBehaviour tankBehaviour;
    TankWeapons tankWeapons;
    private bool initialized = false;


    /// <summary>
    /// The cooldowns count fixed physics steps, not rendered frames.
    /// </summary>
    private void FixedUpdate()
    {
        barrelShotTimer += Time.fixedDeltaTime;
        addonShotTimer += Time.fixedDeltaTime;
    }


    private void Update()
    {
        turretAnimationTimer = Mathf.Min(turretAnimationTimer + Time.deltaTime, turretRecoilDuration);
        TurretRecoil();

        //Buff Update
        for (int i = buffStack.Count - 1; i >= 0; i--)
        {
            WeaponSlot buffSlot = buffStack[i];
            buffSlot.Shoot(Owner, CalculateMovementMultiplier(), false);
            buffSlot.Duration = Mathf.Max(buffSlot.Duration - Time.deltaTime, 0f);

            if (buffSlot.Duration == 0)
            {
                buffSlot.Deactivate(false);
                buffStack.Remove(buffSlot);
            }
        }

        //WeaponReset Update
        if (barrelResetInProgress)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
                Debug.Log("BarrelResetInProgress");

            barrelResetTimer -= Time.deltaTime;
            if (barrelResetTimer <= 0)
            {
                barrelResetInProgress = false;
                SetWeapon(initialBarrelWeapon, barrelResetTriggerEvent);
            }
        }

        if (addonResetInProgress)
        {
            addonResetTimer -= Time.deltaTime;
            if (addonResetTimer <= 0)
            {
                addonResetInProgress = false;
                SetWeapon(initialAddonWeapon, addonResetTriggerEvent);
            }
        }
    }

    /// <summary>
    /// The timer is turned into a 0..1 fraction that selects a z offset from the recoil curve. For
    /// example, a timer of 0.05 with a 0.2 duration evaluates the curve at 0.25, and the result is
    /// added to the rest z.
    /// </summary>
    private void TurretRecoil()
    {
        var localPos = turret.localPosition;
        var persantage = turretAnimationTimer / turretRecoilDuration;
        localPos.z = turretDefaultPosition.z + turretRecoilStyle.Evaluate(persantage);
        turret.localPosition = localPos;

    }

    private void Awake()
    {
    }

    /// <summary>
    /// Resets only after Initialize, because before that the component references and initial slots
    /// are not set up.
    /// </summary>
    private void OnEnable()
    {
        if (initialized)
            ResetTankWeapons();
    }

    private void OnDisable()
    {
        if (initialized)
            ResetTankWeapons();
    }

    /// <summary>
    /// The order matters. The components must be fetched before InstallWeapon, which uses
    /// tankWeapons and tankBehaviour. The rest position must be recorded before any recoil moves
    /// the turret. The timer starts at the full duration, so no recoil plays at spawn.
    /// </summary>
    public void Initialize()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            Debug.Log("TankShooting.Initialize()", this);

        tankBehaviour = GetComponent<TankBehaviour>();
        tankWeapons = GetComponent<TankWeapons>();

        InstallWeapon(initialBarrelWeapon);
        InstallWeapon(initialAddonWeapon);

        turretDefaultPosition = turret.localPosition;

        turretAnimationTimer = turretRecoilDuration;
        turretRecoilStyle = defaultTurretRecoilStyle.Variable;
        Owner = tankBehaviour.Player;

        initialized = true;

        // The handler is removed again in OnDestroy.
        tankBehaviour.OnResetTank += ResetTankWeapons;
        ResetTankWeapons();
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
            Debug.Log("Tankshooting.Initialize() -- DONE!");
    }

    private void OnDestroy()
    {
        tankBehaviour.OnResetTank -= ResetTankWeapons;
    }

    /// <summary>
    /// TankWeapons caches Weapon objects by name, so each weapon is instantiated under its hull,
    /// turret or buff parent only once and reused on later installs. The cached or new Weapon is
    /// then handed to the installer for its type. Types not listed install nothing.
    /// </summary>
    private void InstallWeapon(WeaponInstallation weaponInstallation, bool hardReset = false)
    {

        Weapon weapon = tankWeapons.GetWeapon(weaponInstallation.weaponName);

        if (weapon == null)
        {
            switch (weaponInstallation.InstallationLocation())
            {
                case WeaponInstallation.InstallationLocationEnum.HULL:
                    weapon = weaponInstallation.Install(hullInstallationParent, tankBehaviour.TankProperties);
                    break;

                case WeaponInstallation.InstallationLocationEnum.TURRET:
                    weapon = weaponInstallation.Install(turretInstallationParent, tankBehaviour.TankProperties);
                    break;

                case WeaponInstallation.InstallationLocationEnum.BUFF:
                    weapon = weaponInstallation.Install(buffInstallationParent, tankBehaviour.TankProperties);
                    break;
            }
            tankWeapons.AddWeapon(weaponInstallation.weaponName, weapon);
        }

        switch (weaponInstallation.InstallationType())
        {
            case WeaponInstallation.InstallationTypeEnum.ADDON:
                InstallAddon(weaponInstallation, weapon, true, hardReset);
                break;
            case WeaponInstallation.InstallationTypeEnum.BARREL:
                InstallBarrelWeapon(weaponInstallation, weapon, true, hardReset);
                break;
            case WeaponInstallation.InstallationTypeEnum.BUFF:
                InstallBuff(weaponInstallation, weapon, true);
                break;
            case WeaponInstallation.InstallationTypeEnum.SUPERADDON:
                InstallSuperAddon(weaponInstallation, weapon, true, hardReset);
                break;
            case WeaponInstallation.InstallationTypeEnum.SUPERBARREL:
                InstallSuperBarrelWeapon(weaponInstallation, weapon, true, hardReset);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Barrel and addon installs are refused while their delayed reset is pending, unless the
    /// current slot allows new installs during use. All other types, including both super types,
    /// pass.
    /// </summary>
    private bool CanBeInstalled(WeaponInstallation weaponInstallation)
    {
        switch (weaponInstallation.InstallationType())
        {
            case WeaponInstallation.InstallationTypeEnum.BARREL:
               return !barrelResetInProgress || (barrelResetInProgress && currentBarrelWeapon.AllowNewInstallationDuringUse);


            case WeaponInstallation.InstallationTypeEnum.ADDON:
               return !addonResetInProgress || (addonResetInProgress && currentAddonWeapon.AllowNewInstallationDuringUse);

            default:
                break;
        }

        return true;
    }

    /// <summary>
    /// The gate is checked before the null check. hardReset skips the gate, which is how resets
    /// install the initial weapon. The new-weapon event and stats entry happen only when
    /// triggerNewWeaponEvent is set. Returns whether the install went ahead.
    /// </summary>
    public bool SetWeapon(WeaponInstallation weaponInstallation, bool triggerNewWeaponEvent = true, bool hardReset = false)
    {
        if (!CanBeInstalled(weaponInstallation) && !hardReset)
        {
            return false;
        }
            
        if (weaponInstallation == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                Debug.LogWarning("WeaponInstallation is null, couldn't install weapon");
            return false;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            Debug.Log("Install new weapon " + weaponInstallation.weaponName);
        InstallWeapon(weaponInstallation, hardReset);
        if (triggerNewWeaponEvent)
        {
            OnInstallNewWeapon?.Invoke(weaponInstallation);
            Tanknarok.Stats.Stats_Weapon.InstalledNewWeapon(tankBehaviour.Player, weaponInstallation.weaponID);
        }

        return true;
    }

    /// <summary>
    /// Super variants also become the slot's default, so later resets return to them. The default
    /// is stored even if the following SetWeapon is refused by CanBeInstalled.
    /// </summary>
    public void SetWeaponAsDefault(WeaponInstallation weapon)
    {
        switch (weapon.InstallationType())
        {
            case WeaponInstallation.InstallationTypeEnum.ADDON:
            case WeaponInstallation.InstallationTypeEnum.SUPERADDON:
                initialAddonWeapon = weapon;
                break;
            case WeaponInstallation.InstallationTypeEnum.BARREL:
            case WeaponInstallation.InstallationTypeEnum.SUPERBARREL:
                initialBarrelWeapon = weapon;
                break;
            default:
                break;
        }
        SetWeapon(weapon, true, false);
    }

    /// <summary>
    /// Clears any pending addon reset. The current slot is deactivated and archived even when it
    /// has the same ID as the new one. A fresh WeaponSlot is created on every install.
    /// </summary>
    private void InstallAddon(WeaponInstallation installation, Weapon weapon, bool forceChange = false, bool hardReset = false)
    {
        addonResetInProgress = false;

        if (currentAddonWeapon != null)
        {
            currentAddonWeapon.Deactivate(hardReset);
            if (previousAddonWeapons.ContainsKey(currentAddonWeapon.ID))
            {
                previousAddonWeapons.Remove(currentAddonWeapon.ID);
            }

            previousAddonWeapons.Add(currentAddonWeapon.ID, currentAddonWeapon);
        }

        currentAddonWeapon = new WeaponSlot(weapon, installation.weaponID);
        currentAddonWeapon.Activate();
        OnInstallNewAddon?.Invoke(installation.weaponName);
    }

    /// <summary>
    /// The old slot is deactivated and archived only when its ID differs. Reinstalling the same ID,
    /// for example a reset while the initial gun is current, just replaces the slot object.
    /// </summary>
    private void InstallBarrelWeapon(WeaponInstallation installation, Weapon weapon, bool forceChange = false, bool hardReset = false)
    {
        barrelResetInProgress = false;

        if (currentBarrelWeapon != null)
        {
            if (currentBarrelWeapon.ID != installation.weaponID)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                    Debug.Log("<color=red>Deactivate current gun</color>");

                currentBarrelWeapon.Deactivate(hardReset);
                if (previousBarrelWeapons.ContainsKey(currentBarrelWeapon.ID))
                {
                    previousBarrelWeapons.Remove(currentBarrelWeapon.ID);
                }
                previousBarrelWeapons.Add(currentBarrelWeapon.ID, currentBarrelWeapon);
            }
        }

        currentBarrelWeapon = new WeaponSlot(weapon, installation.weaponID);
        currentBarrelWeapon.Activate();

        OnInstallNewBarrelWeapon?.Invoke(installation.weaponName);
    }

    /// <summary>
    /// Buffs are matched by Weapon reference. Because InstallWeapon reuses the cached Weapon for a
    /// name, picking up the same buff again reinitializes the existing slot instead of adding a
    /// second one.
    /// </summary>
    private void InstallBuff(WeaponInstallation installation, Weapon weapon, bool forceChange = false)
    {
        WeaponSlot newBuff = new WeaponSlot(weapon, installation.weaponID);

        bool replaced = false;
        foreach (WeaponSlot weaponSlot in buffStack)
        {
            if (weaponSlot.Weapon == weapon)
            {
                weaponSlot.Reinitialize();
                replaced = true;
                break;
            }
        }

        if (!replaced)
        {
            buffStack.Add(newBuff);
            newBuff.Activate();
        }

        OnInstallNewBuff?.Invoke(installation.weaponName);
    }
    /// <summary>
    /// Works like InstallBarrelWeapon, but leaves barrelResetInProgress as it is and always
    /// deactivates without a hard reset. A pending reset keeps counting and will install the
    /// initial barrel weapon when it runs out.
    /// </summary>
    private void InstallSuperBarrelWeapon(WeaponInstallation installation, Weapon weapon, bool forceChange = false, bool hardReset = false)
    {
        if (currentBarrelWeapon != null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                Debug.Log("<color=green> CurrentID (" + currentBarrelWeapon.ID + ") - InstallationID (" + installation.weaponID + ")</color>");
            if (currentBarrelWeapon.ID != installation.weaponID)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                    Debug.Log("<color=red>Deactivate current gun</color>");

                currentBarrelWeapon.Deactivate(false);

                if (previousBarrelWeapons.ContainsKey(currentBarrelWeapon.ID))
                {
                    previousBarrelWeapons.Remove(currentBarrelWeapon.ID);
                }

                previousBarrelWeapons.Add(currentBarrelWeapon.ID, currentBarrelWeapon);
            } 
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            Debug.Log("<color=green>Install new Super Barrel weapon</color>");
        currentBarrelWeapon = new WeaponSlot(weapon, installation.weaponID);
        currentBarrelWeapon.Activate();

        OnInstallNewBarrelWeapon?.Invoke(installation.weaponName);
    }
    /// <summary>
    /// Works like InstallAddon, but leaves addonResetInProgress as it is, so a pending addon reset
    /// still runs out later.
    /// </summary>
    private void InstallSuperAddon(WeaponInstallation installation, Weapon weapon, bool forceChange = false, bool hardReset = false)
    {
        if (currentAddonWeapon != null)
        {
            currentAddonWeapon.Deactivate(hardReset);
            if (previousAddonWeapons.ContainsKey(currentAddonWeapon.ID))
            {
                previousAddonWeapons.Remove(currentAddonWeapon.ID);
            }

            previousAddonWeapons.Add(currentAddonWeapon.ID, currentAddonWeapon);
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            Debug.Log("<color=green>Install new Super Addon weapon</color>");
        currentAddonWeapon = new WeaponSlot(weapon, installation.weaponID);
        currentAddonWeapon.Activate();

        OnInstallNewAddon?.Invoke(installation.weaponName);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this fires when the weapon is ready, or when a
    /// weapon is present and ignoreTimer is set. An emptied weapon starts one delayed reset, which
    /// raises the new-weapon event only for non-dummy shots. Returns whether a shot was fired.
    /// </summary>
    public bool FireBarrelWeapon(bool networkDummy = false, bool ignoreTimer = false)
    {
        if (BarrelReadyToFire() || currentBarrelWeapon.Weapon != null && ignoreTimer)
        {
            FireBarrelWeapon(currentBarrelWeapon, networkDummy);

            OnShootWeapon?.Invoke(WeaponType.BARREL);

            if (currentBarrelWeapon.IsEmpty() && !barrelResetInProgress)
            {
                ResetBarrelWeapon(false, !networkDummy);

                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                    Debug.Log("---SHOOTING---- Current barrel weapon is empty - Reset Barrel Weapon");
            }
            return true;
        }
        return false;
    }
   
    /// <summary>
    /// For example, with FireRate 0.5 and a 0.02 fixed step, the weapon is ready 25 steps after the
    /// last shot.
    /// </summary>
    public bool BarrelReadyToFire()
    {
        return currentBarrelWeapon.Weapon != null && barrelShotTimer >= currentBarrelWeapon.FireRate;
    }

    /// <summary>
    /// The immediate path uses a hard reset to bypass the install gate. The delayed path takes its
    /// wait from the current slot's DeactivationDelay. A second delayed request while one is
    /// pending is ignored, so the timer is not restarted.
    /// </summary>
    public void ResetBarrelWeapon(bool ignoreDeactivationDelay, bool triggerEvent = false)
    {
        if (ignoreDeactivationDelay)
            SetWeapon(initialBarrelWeapon, triggerEvent, true);
        else
        {
            if (!barrelResetInProgress)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                    Debug.Log("Start delayed barrel weapon reset");

                barrelResetTimer = currentBarrelWeapon.DeactivationDelay;
                barrelResetTriggerEvent = triggerEvent;
                barrelResetInProgress = true;
            }
        }
    }

    /// <summary>
    /// Pending-reset state for each slot. Update counts the timer down and then installs the
    /// initial weapon, passing on the stored trigger flag.
    /// </summary>
    bool barrelResetInProgress;
    bool barrelResetTriggerEvent;
    float barrelResetTimer;

    bool addonResetInProgress;
    bool addonResetTriggerEvent;
    float addonResetTimer;
    /// <summary>
    /// Unlike the barrel version, a delayed request restarts the timer even if a reset is already
    /// pending. FireAddonWeapon avoids this by checking addonResetInProgress first.
    /// </summary>
    public void ResetAddonWeapon(bool ignoreDeactivationDelay, bool triggerEvent = false)
    {
        if (ignoreDeactivationDelay)
            SetWeapon(initialAddonWeapon, triggerEvent, true);
        else
        {
            addonResetTimer = currentAddonWeapon.DeactivationDelay;
            addonResetTriggerEvent = triggerEvent;
            addonResetInProgress = true;
        }
    }

    /// <summary>
    /// Deactivates and removes every buff. The loop runs backwards so removal does not shift
    /// unvisited entries.
    /// </summary>
    public void ResetBuffs()
    {
        for (int i = buffStack.Count - 1; i >= 0; i--)
        {
            WeaponSlot buffSlot = buffStack[i];
            buffSlot.Deactivate(false);
            buffStack.Remove(buffSlot);
        }
    }

    #region FireWeaponSlots
    /// <summary>
    /// Archived slots share barrelShotTimer with the current barrel, so firing either one restarts
    /// the common cooldown. An emptied archived slot is deactivated but stays in the dictionary. An
    /// unknown ID does nothing.
    /// </summary>
    public void FirePreviousBarrelWeapon(int weaponID, bool networkDummy = false, bool ignoreTimer = false)
    {
        WeaponSlot weaponSlot;
        if (previousBarrelWeapons.TryGetValue(weaponID, out weaponSlot))
        {
            if (weaponSlot.Weapon != null && (ignoreTimer || barrelShotTimer >= weaponSlot.FireRate))
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                    Debug.Log("Fire <color=yellow>Last</color> Barrel Weapon");
                FireBarrelWeapon(weaponSlot, networkDummy);

                OnShootWeapon?.Invoke(WeaponType.BARREL);

                if (weaponSlot.IsEmpty())
                {
                    weaponSlot.Deactivate(false);
                }
            }
        } 
    }
    #endregion FireWeaponSlots


    /// <summary>
    /// The parameter hides the field, hence this. Passing null falls back to the default curve.
    /// </summary>
    public void TriggerTurretRecoil(AnimationCurveVariable turretRecoilStyle)
    {
        turretAnimationTimer = 0;

        if (turretRecoilStyle == null)
        {
            this.turretRecoilStyle = defaultTurretRecoilStyle.Variable;
        }
        else
        {
            this.turretRecoilStyle = turretRecoilStyle.Variable;
        }
    }

    /// <summary>
    /// Every barrel shot, current or archived, goes through here and restarts the shared cooldown.
    /// Dummy shots skip the movement calculation and use the existing ShotVelocityMultiplier.
    /// </summary>
    private void FireBarrelWeapon(WeaponSlot weapon, bool networkDummy = false)
    {
        barrelShotTimer = 0;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            Debug.Log("<color=magenta>BarrelShotTimer = 0</color>");

        if (!networkDummy)
            ShotVelocityMultiplier = CalculateMovementMultiplier();

        weapon.Shoot(Owner, ShotVelocityMultiplier, networkDummy);
    }

    public void StopShootBarrelWeapon()
    {
        if (currentBarrelWeapon.Weapon != null)
        {
            currentBarrelWeapon.Weapon.StopShooting();
            OnStopShootWeapon?.Invoke(WeaponType.BARREL);
        }
            
    }

    /// <summary>
    /// Returns nothing. The empty-slot sound plays only when the addon slot holds no weapon; a
    /// weapon that is still cooling down stays silent.
    /// </summary>
    public void FireAddonWeapon(bool networkDummy = false, bool ignoreTimer = false)
    {
        if (AddonReadyToFire() || currentAddonWeapon.Weapon != null && ignoreTimer)
        {
            FireAddonWeapon(currentAddonWeapon, networkDummy);
            if (currentAddonWeapon.IsEmpty() && !addonResetInProgress)
            {
                ResetAddonWeapon(false, !networkDummy);
            }
        }
        else if (currentAddonWeapon.Weapon == null)
        {
            PlaySound(emptyAddonSlot);
        }
    }

    public bool AddonReadyToFire()
    {
        return currentAddonWeapon.Weapon != null && addonShotTimer >= currentAddonWeapon.FireRate;
    }

    /// <summary>
    /// Has no timer override. The empty sound depends on the current addon slot, not the archived
    /// one, so it plays only when that archived slot cannot fire and the current addon slot is
    /// empty.
    /// </summary>
    public void FirePreviousAddonWeapon(int weaponID, bool networkDummy = false)
    {
        WeaponSlot weaponSlot;
        if (previousAddonWeapons.TryGetValue(weaponID, out weaponSlot))
        {
            if (weaponSlot.Weapon != null && addonShotTimer >= weaponSlot.FireRate)
            {
                FireAddonWeapon(weaponSlot, networkDummy);
                if (weaponSlot.IsEmpty())
                {
                    weaponSlot.Deactivate(false);
                }
            }
            else if (currentAddonWeapon.Weapon == null)
            {
                PlaySound(emptyAddonSlot);
            }
        }
        
    }

    

    /// <summary>
    /// Addon shots always get a velocity multiplier of 0, so tank movement never affects them. The
    /// shoot event is raised here, whereas barrel shots raise it in their public callers.
    /// </summary>
    private void FireAddonWeapon(WeaponSlot weapon, bool networkDummy = false)
    {
        addonShotTimer = 0;

        weapon.Shoot(Owner, 0f, networkDummy);

        OnShootWeapon?.Invoke(WeaponType.ADDON);
    }

    /// <summary>
    /// Besides the full reset, forgets all archived slots, so later FirePrevious calls find
    /// nothing.
    /// </summary>
    public void ResetTankWeapons(Actor actor)
    {
        ResetTankWeapons();
        previousAddonWeapons.Clear();
        previousBarrelWeapons.Clear();
    }

    /// <summary>
    /// Both slots are reset immediately with a hard reset. The new-weapon event is raised only
    /// where BoltNetwork.IsServer is true.
    /// </summary>
    public void ResetTankWeapons()
    {
        ResetBarrelWeapon(true, BoltNetwork.IsServer);
        ResetAddonWeapon(true, BoltNetwork.IsServer);
        ResetBuffs();
    }

    /// <summary>
    /// Plays an FMOD one-shot event at the tank's current position.
    /// </summary>
    private void PlaySound(string clip)
    {
        RuntimeManager.PlayOneShot(clip, transform.position);
    }

    /// <summary>
    /// The dot product measures how far the movement points along the barrel, and the speed is
    /// mapped from 0..MaxMovementSpeed onto 0..1. For example, moving straight along the barrel at
    /// half of MaxMovementSpeed gives 1 × 0.5, and halving yields 0.25. Moving backwards gives a
    /// negative dot, which is clamped to 0.
    /// </summary>
    private float CalculateMovementMultiplier()
    {
        var barrelForwardDir = tankBehaviour.BarrelDirection.normalized;
        float dot = Vector3.Dot(tankBehaviour.MoveDirectionVector.normalized, barrelForwardDir);
        float speedMultiplier = Utils.Remap(tankBehaviour.TankProperties.CurrentMovementSpeed, 0f, tankBehaviour.TankProperties.MaxMovementSpeed, 0f, 1f);
        return Mathf.Max((dot * speedMultiplier), 0f) * 0.5f;
    }

    #region EnumDefintions
    /// <summary>
    /// Tells the shoot and stop events which slot fired.
    /// </summary>
    public enum WeaponType
    {
        BARREL,
        ADDON
    }
    #endregion EnumDefintions

    #region Events

    /// <summary>
    /// Install events carry the weapon name. OnInstallNewWeapon carries the whole installation and
    /// is raised only when SetWeapon is asked to trigger it.
    /// </summary>
    public Action<string> OnInstallNewBarrelWeapon;
    public Action<string> OnInstallNewAddon;
    public Action<string> OnInstallNewBuff;
    public Action<WeaponType> OnShootWeapon;
    public Action<WeaponType> OnStopShootWeapon;
    public Action<WeaponInstallation> OnInstallNewWeapon;
    #endregion

    #region Audio
    /// <summary>
    /// FMOD event path played when an addon is fired from an empty slot.
    /// </summary>
    [Header("Audio")]
    [FMODUnity.EventRef]
    [SerializeField] string emptyAddonSlot;
    #endregion Audio
}
