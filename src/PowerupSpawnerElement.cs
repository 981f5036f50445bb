/*
 * Asset, created from the Weapons/Powerup Element menu, holding a tier, weapon installation and
 * mesh for one powerup.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Weapons/Powerup Element")]
public class PowerupSpawnerElement : ScriptableObject
{

    public enum PowerupTier { TIER1, TIER2, TIER3 };
    public PowerupTier tier;
    public WeaponInstallation weapon;
    public Mesh powerupVisual;

    public bool ignoredBySpawner;

    // TEMPORARY!
    [Header("TEMPORARY")]
    public bool active = true;
}
