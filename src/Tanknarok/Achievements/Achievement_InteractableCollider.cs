/*
 * Routes interactable-collider events to stats or achievements. Counters for coin urns, bumpers
 * and drones go out as stat updates, while outhouse and frosty interactions unlock an achievement
 * at once. Initialize and Terminate add and remove the single subscription.
 */
using UnityEngine;

namespace Tanknarok.Achievements
{
    public class Achievement_InteractableCollider : MonoBehaviour
    {
        public static System.Action<AchievementsAndStatsStrings.Stats, int> OnStatUpdated;
        public static System.Action<AchievementsAndStatsStrings.Achievements> OnAchievementUnlocked;

        public static void Initialize()
        {
            Stats.Stats_InteractableCollider.OnInteractableColliderInteraction += OnInteractableColliderInteraction;
        }

        public static void Terminate()
        {
            Stats.Stats_InteractableCollider.OnInteractableColliderInteraction -= OnInteractableColliderInteraction;
        }

        static void OnInteractableColliderInteraction(InteractableColliderType ICtype, int stat)
        {
            // The stat argument is forwarded unchanged as the value for the three counter types
            // and is ignored for the two achievement types; any other collider type raises
            // nothing.
            switch (ICtype)
            {
                case InteractableColliderType.URNE_COIN:
                    OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.coin_urnes_broken, stat);
                    break;

                case InteractableColliderType.BUMPER:
                    OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.bumper_bounces, stat);
                    break;

                case InteractableColliderType.DRONE:
                    OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.drones_stunned, stat);
                    break;

                case InteractableColliderType.OUTHOUSE:
                    OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.ohpoop);
                    break;

                case InteractableColliderType.FROSTY:
                    OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.frostymurder);
                    break;
            }
        }
    }
}
