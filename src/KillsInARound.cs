using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Kills of the current round for the round achievements: killing every other tank (flawless),
/// three kills within three seconds (tankstermination), and killing every other tank without
/// installing a new weapon (weaponspecialist). The checks look at the shooter of the latest kill
/// and return Players.NONE when it does not qualify. Cleared when a round is over.
/// </summary>
public class KillsInARound
{
    private const float killWindow = 3f;
    private const int killsInWindow = 3;

    private static Dictionary<Players, List<float>> killTimes = new Dictionary<Players, List<float>>();
    private static List<Players> installedNewWeapon = new List<Players>();
    private static Players lastShooter = Players.NONE;

    public static void Initialize()
    {
        Reset();
        LevelManager.OnRoundOver -= Reset;
        LevelManager.OnRoundOver += Reset;
    }

    private static void Reset()
    {
        killTimes.Clear();
        installedNewWeapon.Clear();
        lastShooter = Players.NONE;
    }

    public static void TankIInstalledNewWeapon(Players player)
    {
        if (!installedNewWeapon.Contains(player))
        {
            installedNewWeapon.Add(player);
        }
    }

    public static void AddTankKill(Players shooter)
    {
        if (!killTimes.TryGetValue(shooter, out List<float> times))
        {
            times = new List<float>();
            killTimes.Add(shooter, times);
        }

        times.Add(Time.time);
        lastShooter = shooter;
    }

    public static Players CheckKilledAllOtherTanks()
    {
        if (KilledAllOtherTanks())
        {
            return lastShooter;
        }

        return Players.NONE;
    }

    public static Players WithinThreeSeconds()
    {
        if (killTimes.TryGetValue(lastShooter, out List<float> times) && times.Count >= killsInWindow)
        {
            if (times[times.Count - 1] - times[times.Count - killsInWindow] <= killWindow)
            {
                return lastShooter;
            }
        }

        return Players.NONE;
    }

    public static Players CheckUsingSameWeapon()
    {
        if (KilledAllOtherTanks() && !installedNewWeapon.Contains(lastShooter))
        {
            return lastShooter;
        }

        return Players.NONE;
    }

    private static bool KilledAllOtherTanks()
    {
        int otherTanks = TankPropertiesList.Count - 1;
        return otherTanks > 0 && killTimes.TryGetValue(lastShooter, out List<float> times) && times.Count >= otherTanks;
    }
}
