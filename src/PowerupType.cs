/// <summary>
/// Names 23 powerup types in alphabetical order, numbered 0 to 22, with NONE last at 23.
/// </summary>
public enum PowerupType {
    AIRSTRIKE,
    BHG,
    CLUSTER,
    CONTROLLEDMISSILE, 
    EXPLOSIVESHOT,
    FRAGMENTING,
    GIGAVOLT,
    GRENADES,
    HYPERBEAM,
    IONCANNON,
    KROKOGATOR,
    LASER,
    MAIN,
    MINIGUN,
    ORBITALSTRIKE,
    PIERCING,
    PLASMA,
    RAPIDMISSILES,
    SCATTER,
    SEEKINGMISSILES,
    SHIELD,
    SHOTGUN,
    SUPERSPEED,
    NONE
}
