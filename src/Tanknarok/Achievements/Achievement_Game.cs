/*
 * Turns game-flow and weapon events from the Stats layer into achievement unlocks and stat
 * updates, and re-raises them through the two static actions for whatever listener reports them.
 * Initialize subscribes the handlers and stores the tank list that the health and four-player
 * checks read, so it must run before any round or match ends. Round ends drive the per-round
 * checks for a local winner, and match ends push counters. Pickup and barrel-shot events feed the
 * trackers that those round checks consult.
 */
using UnityEngine;

namespace Tanknarok.Achievements
{
    public class Achievement_Game : MonoBehaviour
    {
        /// <summary>
        /// Raised with a stat and the current total read from the Stats counters, not with an
        /// increment.
        /// </summary>
        public static System.Action<AchievementsAndStatsStrings.Stats, int> OnStatUpdated;
        public static System.Action<AchievementsAndStatsStrings.Achievements> OnAchievementUnlocked;

        static IntVariable maxHealth;
        static TankPropertiesList tankList;

        /// <summary>
        /// Static, so the participation award is raised only on the first Initialize of the app's
        /// run; later calls skip it.
        /// </summary>
        static bool firstLaunch = true;

        public static void Initialize(TankPropertiesList listOfTanks, IntVariable maximumHealth)
        {
            Stats.Stats_Game.OnMatchEnded += OnMatchEnded;
            Stats.Stats_Game.OnRoundEnded += OnRoundEnded;
            Stats.Stats_Game.OnPlayedAllThemes += AllThemesPlayed;
            Stats.Stats_Game.OnPerfectMatch += OnPerfectMatch;
            Stats.Stats_Weapon.OnInstallNewWeapon += OnPickedUpPowerup;
            Stats.Stats_Weapon.OnTankShotWithBarrel += OnTankShotWithBarrel;

            tankList = listOfTanks;
            maxHealth = maximumHealth;

            // Raises through OnAchievementUnlocked at once, so a listener attached after
            // Initialize misses the participation award for good.
            CheckIfFirstLaunch();
        }

        public static void Terminate()
        {
            Stats.Stats_Game.OnMatchEnded -= OnMatchEnded;
            Stats.Stats_Game.OnRoundEnded -= OnRoundEnded;
            Stats.Stats_Game.OnPlayedAllThemes -= AllThemesPlayed;
            Stats.Stats_Weapon.OnInstallNewWeapon -= OnPickedUpPowerup;
            Stats.Stats_Weapon.OnTankShotWithBarrel -= OnTankShotWithBarrel;
        }

        static void OnRoundEnded(Stats.Stats_Game.GameType gameType, Players winningPlayer)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS))
                Debug.Log("Winner of round is: <color=yellow>" + winningPlayer + "</color>");

            switch (gameType)
            {
                case Stats.Stats_Game.GameType.LOCAL:
                    HandleLocalRoundEnded();
                    break;
                case Stats.Stats_Game.GameType.ONLINE:
                    HandleOnlineRoundEnded();
                    break;
            }

            // Only a winner that is a local player or NPC tank gets the three per-round checks;
            // NONE or a remote winner skips them.
            if (TankPropertiesList.IsPlayerOrNpcLocalTank(winningPlayer))
            {
                SurvivedWithFullHealth(winningPlayer);
                WonWithoutFireingCannon(winningPlayer);
                WonWithoutPickingUpPowerups(winningPlayer);
            }
        }

        static void HandleLocalRoundEnded()
        {

        }

        static void HandleOnlineRoundEnded()
        {

        }

        static void OnMatchEnded(Stats.Stats_Game.GameType gameType, Players winningPlayer)
        {
            // rounds_played is sent at every match end, whatever the game type; the type-specific
            // stats follow.
            OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.rounds_played, Stats.Stats_Game.roundsPlayed);

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS))
                Debug.Log("Winner of match is: <color=yellow>" + winningPlayer + "</color>");

            switch (gameType)
            {
                case Stats.Stats_Game.GameType.LOCAL:
                    HandleLocalMatchEnded();
                    // Only exactly four local players at match end unlock the achievement; three
                    // do not.
                    CheckIfMatchWasFourPlayerLocal();
                    break;
                case Stats.Stats_Game.GameType.ONLINE:
                    HandleOnlineMatchEnded(winningPlayer);
                    break;
            }
        }

        static void HandleLocalMatchEnded()
        {
            OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.local_matches_played, Stats.Stats_Game.localMatchesPlayed);
        }

        static void HandleOnlineMatchEnded(Players winningPlayer)
        {
            OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.online_matches_won, Stats.Stats_Game.onlineMatchesWon);
        }

        static void SurvivedWithFullHealth(Players winningPlayer)
        {
            // A round without a winner has no tank to inspect.
            if (winningPlayer == Players.NONE)
                return;

            int healthOfWinningPlayer = tankList.GetTank(winningPlayer).Tank.Health;
            int maxHealthOfWinningPlayer = tankList.GetTank(winningPlayer).Tank.MaxHealth;

            // The test is exact equality, so a tank at 99 of 100 health does not qualify.
            if (healthOfWinningPlayer == maxHealthOfWinningPlayer)
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.healthy);
        }

        static void AllThemesPlayed()
        {
            OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.explorer);
        }

        static void OnPerfectMatch()
        {
            OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.perfection);
        }

        static void CheckIfFirstLaunch()
        {
            if (firstLaunch)
            {
                firstLaunch = false;

                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.participationaward);
            }
        }

        static void OnPickedUpPowerup(int weaponID, Players player)
        {
            // Pickups of weapon IDs 11 and 4 are left out, so they do not spoil the no-powerup
            // achievement.
            if (weaponID != 11 && weaponID != 4)
                NoPowerupsPickedUp.AddPlayer(player);
        }

        static void WonWithoutPickingUpPowerups(Players winningPlayer)
        {
            if (NoPowerupsPickedUp.CheckPlayerWithoutPowerup(winningPlayer))
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.whoneedsthoseanyway);
            }

            // Reset after each check, so the next round starts with no recorded pickups.
            NoPowerupsPickedUp.Reset();
        }

        static void OnTankShotWithBarrel(Players player)
        {
            // Raised by Stats_Weapon for each barrel or superbarrel shot by a local player or NPC
            // tank outside the lobby themes.
            NoBarrelShotsFired.AddPlayer(player);
        }

        static void WonWithoutFireingCannon(Players winningPlayer)
        {
            if (NoBarrelShotsFired.CheckNotShootingWithBarrel(winningPlayer))
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.myrighttriggeraintworkin);
            }

            // Cleared after each check, which makes barrel shots a per-round record.
            NoBarrelShotsFired.Reset();
        }

        static void CheckIfMatchWasFourPlayerLocal()
        {
            if (tankList.LocalPlayers.Count == 4)
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.ihavefriends);
            }
        }
    }
}
