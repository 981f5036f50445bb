/// <summary>
/// Tells whether a kill landed after the shooter had already died, e.g. from a shot still in the
/// air (takingyouwithme).
/// </summary>
public class KillsFromTheGrave
{
    private static TankPropertiesList tanks;

    public static void Initialize(TankPropertiesList tankList)
    {
        tanks = tankList;
    }

    public static bool CheckKillFromTheGrave(Players shooter, Players target)
    {
        if (shooter == target)
        {
            return false;
        }

        TankPropertiesContent shooterTank = tanks.GetTank(shooter);
        return shooterTank != null && shooterTank.Tank.IsActorDead();
    }
}
