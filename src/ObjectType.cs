/// <summary>
/// Six object categories, from DEFAULT at 0 through STATIC_BLOCKER at 5.
/// </summary>
public enum ObjectType {
    DEFAULT,
    POWERUP,
    SPAWNPOINT,
    VARIATION,
    HAZARD,
    STATIC_BLOCKER
}
