/// <summary>
/// Seven held-object settings, from Transform at 0 through Spawnpoint at 6.
/// </summary>
public enum HeldObjectSettings {
    Transform,
    NoPosition,
    NoRotation,
    NoScale,
    Powerup,
    Hazard,
    Spawnpoint
}
