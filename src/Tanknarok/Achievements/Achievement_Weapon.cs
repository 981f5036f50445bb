/*
 * Turns kill and weapon-install events from Stats_Weapon into kill stats and combat achievements,
 * keeping per-match and per-round trackers in static helpers. Initialize resets those helpers and
 * subscribes. Each kill then runs through revenge and streak tracking whoever the shooter is,
 * while the weapon, multi-kill, self-kill, grave and round checks run only for a local player's
 * kills. Match end clears the streak and the revenge record, so both last at most one match.
 */
using UnityEngine;

namespace Tanknarok.Achievements
{
    public class Achievement_Weapon
    {
        public static System.Action<AchievementsAndStatsStrings.Stats, int> OnStatUpdated;
        public static System.Action<AchievementsAndStatsStrings.Achievements> OnAchievementUnlocked;

        /// <summary>
        /// A single streak tracker shared by all kills; it starts with no player and is reset at
        /// each match end.
        /// </summary>
        static KillStreak killStreak = new KillStreak(Players.NONE);

        public static void Initialize(TankPropertiesList tanks)
        {
            KillsFromTheGrave.Initialize(tanks);
            KillsInARound.Initialize();
            RevengeKill.Initialize();
            Stats.Stats_Weapon.OnInstallNewWeapon += OnInstallNewWeapon;
            Stats.Stats_Weapon.OnTankKilled += OnTankKilled;
            Stats.Stats_Game.OnMatchEnded += OnMatchEnded;
        }

        public static void Terminate()
        {
            Stats.Stats_Weapon.OnInstallNewWeapon -= OnInstallNewWeapon;
            Stats.Stats_Weapon.OnTankKilled -= OnTankKilled;
            Stats.Stats_Game.OnMatchEnded -= OnMatchEnded;
        }

        static void OnInstallNewWeapon(int weaponID, Players installedPlayer)
        {
            // Weapon IDs 11 and 4 are not counted as a new weapon for the round tracker, the same
            // exclusion Achievement_Game makes.
            if (weaponID != 11 && weaponID != 4)
                KillsInARound.TankIInstalledNewWeapon(installedPlayer);
        }

        static void OnTankKilled(bool shooterIsLocalPlayer, Players shooter, Players target, int weaponID)
        {
            // These two run before the local check so that kills by remote shooters are recorded
            // too; only the unlocks inside them are limited to local shooters.
            CheckRevenge(shooterIsLocalPlayer, shooter, target);
            CheckKillStreak(shooterIsLocalPlayer, shooter, target, weaponID);

            if (shooterIsLocalPlayer)
            {
                CheckWeaponKills(weaponID);
                CheckTwoTanksWithOneShot(shooter);
                CheckKilledSelf(shooter,target);
                CheckKillFromTheGrave(shooterIsLocalPlayer, shooter, target, weaponID);
                CheckKillsDuringRound(shooter);

                // Sends the running total from Stats_Weapon, which already counts this kill.
                OnStatUpdated?.Invoke(AchievementsAndStatsStrings.Stats.kills, Stats.Stats_Weapon.numberOfKills);
            }
        }

        static void OnMatchEnded(Stats.Stats_Game.GameType gameType, Players winningPlayer)
        {
            killStreak.ResetKillStreak();
            // Re-initializing RevengeKill drops the record of who killed whom, so a revenge must
            // fall within one match.
            RevengeKill.Initialize();
        }

        static void CheckTwoTanksWithOneShot(Players shooter)
        {
            // Passes the current game time along with the shooter for the helper's timing check.
            if (TwoTanksInOne.CheckIfTwoInOne(shooter, Time.time))
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.economical);
            }
        }

        static void CheckKillsDuringRound(Players shooter)
        {
            // The kill is added before the three checks so they count it; each check returns a
            // player or NONE, and any non-NONE result unlocks.
            KillsInARound.AddTankKill(shooter);

            if (KillsInARound.CheckKilledAllOtherTanks() != Players.NONE)
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.flawless);

            }

            if (KillsInARound.WithinThreeSeconds() != Players.NONE)
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.tankstermination);

            }

            if (KillsInARound.CheckUsingSameWeapon() != Players.NONE)
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.weaponspecialist);
            }
        }

        static void TankInstalledNewWeapon(int weaponID, Players player)
        {

        }

        static void CheckKillStreak(bool shooterIsLocalPlayer, Players shooter, Players target, int weaponID)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS))
                Debug.Log("<color=magenta>Checking killstreak: </color>" + shooter + " killed " + target + " with " + weaponID);

            // The tracker is updated for every kill, but only a local shooter unlocks, and the
            // achievement raised is whichever one the tracker reports for the current streak.
            if (killStreak.CheckKillStreak(shooter, target, weaponID) && shooterIsLocalPlayer)
            {
                OnAchievementUnlocked?.Invoke(killStreak.GetCurrentKillStreak());
            }
        }

        static void CheckWeaponKills(int weaponID)
        {
            // A weapon mapped to the general kills stat sends nothing here, because that total is
            // sent after the checks; any other weapon sends its per-weapon count from
            // Stats_Weapon.
            if (WeaponKills.GetWeaponToUpdate(weaponID) != AchievementsAndStatsStrings.Stats.kills)
                OnStatUpdated?.Invoke(WeaponKills.GetWeaponToUpdate(weaponID), Stats.Stats_Weapon.GetKilledByWeaponStat(weaponID));
        }

        static void CheckKilledSelf(Players shooter, Players target)
        {
            // A shooter equal to the target means the tank killed itself.
            if (shooter == target)
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.waitwhat);
            }
        }

        static void CheckRevenge(bool shooterIsLocalPlayer, Players shooter, Players target)
        {
            RevengeKill.AddTankKill(shooter, target);

            if (RevengeKill.CheckRevengeKill(shooter, target) && shooterIsLocalPlayer)
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.sweetrevenge);
            }
        }

        static void CheckKillFromTheGrave(bool shooterIsLocalPlayer, Players shooter, Players target, int weaponID)
        {
            // The helper is queried for every local kill, but the unlock also needs weapon ID 2.
            bool killFromTheGrave = KillsFromTheGrave.CheckKillFromTheGrave(shooter, target);

            if (shooterIsLocalPlayer && killFromTheGrave && weaponID == 2)
            {
                OnAchievementUnlocked?.Invoke(AchievementsAndStatsStrings.Achievements.takingyouwithme);
            }
        }
    }
}
