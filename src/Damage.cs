using UnityEngine;

/// <summary>
/// One hit handed to Actor.Damage: how much, by whom, with which weapon, of which kind and from
/// which direction.
/// </summary>
public class Damage
{
    public enum DamageType
    {
        HITPOINT,
        STUN
    }

    public DamageType damageType;

    private float hitPoints;
    private Players attacker;
    private int weaponID;

    public Damage(float hitPoints, Players attacker, int weaponID, DamageType damageType, Vector3 direction)
    {
        this.hitPoints = hitPoints;
        this.attacker = attacker;
        this.weaponID = weaponID;
        this.damageType = damageType;
    }

    /// <summary>
    /// Hit points for HITPOINT damage, stun percentage for STUN.
    /// </summary>
    public float HitPoints => hitPoints;

    public Players Attacker => attacker;

    public int WeaponID => weaponID;
}
