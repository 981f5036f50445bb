/*
 * Stores the tuning for one weapon as an asset. It covers how the weapon fires and deals damage,
 * its ammo, timing, recoil and shot pool. It also holds FMOD sound events with on/off flags,
 * controller rumble, and values used for NPC tanks such as range, and whether aiming or a lob shot
 * is needed.
 */
using System;
using UnityEngine;


[CreateAssetMenu(fileName = "Weapon Settings", menuName = "Scriptable Object/Special/Weapon Settings", order = 1)]
public class WeaponSettings : ScriptableObject
{
    [HeaderAttribute("Weapon Type")]
    [Tooltip("What kind of weapon is this")]
    public WeaponCategory weaponType;
    [Tooltip("How this weapon fire its bullets")]
    public WeaponFireType weaponFireType;
    [Tooltip("For how long can the weapon be used, should only be used when fire rate is set to 0")]
    public float duration;
    [HeaderAttribute("Damage Method")]
    [Tooltip("The type damage method this weapon has")]
    public WeaponDamageMethod weaponDamageMethod = WeaponDamageMethod.PROJECTILE;

    [HeaderAttribute("Ammo")]
    [Tooltip("How many times a weapon can be fired before deactivating, 'Infinity' can be used for infinite shots")]
    public int ammo = 1;
    [Tooltip("Should installing new weapons during use be allowed?")]
    public bool allowNewInstallationDuringUse = true;


    [HeaderAttribute("Installation")]
    [Tooltip("How long should the weapon stay visible after shooting the last shot")]
    public float uninstallDuration;

    [HeaderAttribute("Fire Intensity")]
    [Tooltip("How much power should the shot be released with")]
    public float fireIntensity;

    [HeaderAttribute("Recoil")]
    [Tooltip("The reduction in tank movement speed per shot")]
    public float recoil = 0.1f;

    [HeaderAttribute("Fire Rate")]
    [Tooltip("How fast the weapon fires")]
    public float fireRate = 0.25f;
    [HeaderAttribute("Rapid Shot Delay")]
    [Tooltip("If the weapon fires multiple shots from a coroutine, this is the delay between every shot")]
    public float rapidShotDelay;

    [HeaderAttribute("ShotPool")]
    public ObjectPool shotPool;

    [HeaderAttribute("Audio")]
    public bool useInstallSnd = true;
    /// <summary>
    /// These strings hold FMOD event paths chosen in the inspector through the EventRef attribute;
    /// the matching use flags turn each sound on or off.
    /// </summary>
    [FMODUnity.EventRef]
    public string installSnd;
    public bool useShootSnd = true;
    [FMODUnity.EventRef]
    public string shootSnd;
    public bool useUninstallSnd = true;
    [FMODUnity.EventRef]
    public string uninstallSnd;

    [HeaderAttribute("Rumble")]
    public float rumbleStrength;
    public float rumbleDuration;

    [HeaderAttribute("NPC Helpers")]
    public PowerupType powerupType;
    public bool controllable;
    public float weaponRange = 5f;
    public bool aimingNeeded = true;
    public bool shootsThroughWalls;
    public bool isLobShot;
}
