/// <summary>
/// Two tower types: Ground at 0 and Wall at 1.
/// </summary>
public enum TowerType
{
    Ground,
    Wall
}
