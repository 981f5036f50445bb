/*
 * Forwards each honk-count change as the honks stat, reading the running total from Stats_Tank
 * because the event itself carries no value.
 */
using UnityEngine;

namespace Tanknarok.Achievements
{
    public class Achievement_Tank
    {
        public static System.Action<AchievementsAndStatsStrings.Stats, int> OnStatUpdated;

        public static void Initialize()
        {
            Stats.Stats_Tank.OnHonkCountUpdated += OnHonkCountUpdated;    
        }

        public static void Terminate()
        {
            Stats.Stats_Tank.OnHonkCountUpdated -= OnHonkCountUpdated;
        }

        static void OnHonkCountUpdated()
        {
            OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.honks, Stats.Stats_Tank.honkCount);
        }
    }
}
