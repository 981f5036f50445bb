/*
 * Keeps lifetime weapon counters for local tanks and per-weapon kill counts, loaded from
 * PlayerPrefs by Initialize and written back by Terminate. UpdateStats takes each shot, counts it,
 * and totals its impacts into hits and damage. It then passes each deadly impact to the kill
 * handling, which updates the kill counts before raising OnTankKilled. Weapon assets are loaded
 * from Resources on first need into a dictionary keyed by weapon ID, which the counters use to
 * tell barrel shots apart and to recognise known weapons. Shots and kills in the two lobby themes
 * are not counted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tanknarok.Stats
{
    public class Stats_Weapon
    {
        //GENERAL WEAPON STATS
        public static int numberOfShotsFired = 0;
        public static int numberOfBarrelShotsFired = 0;
        public static int numberOfAddonShotsFired = 0;
        public static int numberOfShotsHit = 0;
        public static int numberOfShotsMissed = 0;
        public static int damageDealt = 0;
        /// <summary>
        /// Increased only for kills by a local player's tank, with a victim, using a weapon found
        /// among the loaded assets.
        /// </summary>
        public static int numberOfKills = 0;



        /// <summary>
        /// While false, PrintStats returns at once whatever the log level.
        /// </summary>
        static bool printStats = false;

        /// <summary>
        /// Weapon assets keyed by weapon ID, filled once by GetAllWeaponInstallations and never
        /// cleared here.
        /// </summary>
        static Dictionary<int, WeaponInstallation> weapons = new Dictionary<int, WeaponInstallation>();
        /// <summary>
        /// Kill counts per weapon ID; every key comes from the loaded assets, so GetWeaponKey finds
        /// a save key for each in Terminate.
        /// </summary>
        static Dictionary<int, Stats_Utils.IntStat> killedByWeaponType = new Dictionary<int, Stats_Utils.IntStat>();

        /// <summary>
        /// Arguments are whether the shooter is a local player, the shooter, the victim and the
        /// weapon ID.
        /// </summary>
        public static System.Action<bool, Players, Players, int> OnTankKilled;
        public static System.Action<int, Players> OnInstallNewWeapon;
        public static System.Action<Players> OnTankShotWithBarrel;

        public static void Initialize()
        {
            // Assets load first because the per-weapon loop below reads each asset's save key.
            GetAllWeaponInstallations();

            numberOfShotsFired = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.numberOfShotsFired, 0);
            numberOfBarrelShotsFired = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.numberOfBarrelShotsFired, 0);
            numberOfAddonShotsFired = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.numberOfAddonShotsFired, 0);
            numberOfShotsHit = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.numberOfShotsHit, 0);
            numberOfShotsMissed = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.numberOfShotsMissed, 0);
            damageDealt = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.damageDealt, 0);
            numberOfKills = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.numberOfKills, 0);

            // A second call (the scene loaded again) reloads the saved counts over the entries.
            foreach (WeaponInstallation wi in weapons.Values)
            {
                // A weapon with no saved count starts at zero.
                int tempStat = PlayerPrefsUtils.GetInt(wi.weaponKey, 0);

                killedByWeaponType[wi.weaponID] = new Stats_Utils.IntStat(tempStat);
            }
        }

        public static void Terminate()
        {
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.numberOfShotsFired, numberOfShotsFired);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.numberOfBarrelShotsFired, numberOfBarrelShotsFired);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.numberOfAddonShotsFired, numberOfAddonShotsFired);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.numberOfShotsHit, numberOfShotsHit);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.numberOfShotsMissed, numberOfShotsMissed);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.damageDealt, damageDealt);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.numberOfKills, numberOfKills);

            // Each count is saved under its weapon's own key, the one Initialize reads back.
            foreach (int weaponID in killedByWeaponType.Keys)
            {
                PlayerPrefsUtils.SetInt(GetWeaponKey(weaponID), killedByWeaponType[weaponID].stat);
            }
        }

        public static void InstalledNewWeapon(Players player, int weaponID)
        {
            // Loads the assets so the lookup below works even if this call comes before
            // Initialize.
            GetAllWeaponInstallations();

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS))
                Debug.Log("<color=red>" + player + " installed new " + weapons[weaponID] + "</color>");

            // Only local player or NPC tanks raise OnInstallNewWeapon; remote installs are
            // dropped.
            if (!TankPropertiesList.IsPlayerOrNpcLocalTank(player))
                return;

            OnInstallNewWeapon?.Invoke(weaponID, player);
        }

        public static void UpdateStats(ShotInfo shotInfo)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS))
                Debug.Log("<color=red>Stats_Weapon.UpdateStats()</color>");

            // Nothing is counted in the two lobby themes, and no kill from a shot there reaches
            // listeners.
            if (PlayingInLobbyTheme())
                return;

            if (!TankPropertiesList.IsPlayerOrNpcLocalTank(shotInfo.player))
                return;

            // Counting the shot before HandleShotInfo lets the missed count include it: 10 fired
            // and 7 hit give 3 missed.
            IncreaseShotsFired(shotInfo);
            HandleShotInfo(shotInfo);
            PrintStats();
        }

        private static bool PlayingInLobbyTheme()
        {
            return LevelManager.ActiveTheme == Theme.MAINLOBBY || LevelManager.ActiveTheme == Theme.WINLOBBY;
        }

        private static void GetAllWeaponInstallations()
        {
            // Loads only while the dictionary is empty; two assets sharing a weapon ID make Add
            // throw.
            if (weapons.Count == 0)
            {
                WeaponInstallation[] tempWeaponInstallations;

                tempWeaponInstallations = Resources.LoadAll<WeaponInstallation>(AssetPathsUtil.weaponInstallations);

                foreach (WeaponInstallation wi in tempWeaponInstallations)
                {
                    weapons.Add(wi.weaponID, wi);
                }
            }
        }

        public static int GetKilledByWeaponStat(int weaponID)
        {
            // An ID with no kill entry yields 0 instead of throwing.
            if (killedByWeaponType.TryGetValue(weaponID, out Stats_Utils.IntStat statInt))
                return statInt.stat;

            return 0;
        }

        public static void RegisterKill(Players shooter, Players playerKilled, int weaponID)
        {
            HandleKill(shooter, playerKilled, weaponID);
        }

        public static void RegisterKill(ShotInfo shotInfo, ImpactData.SingleData singleImpactData)
        {
            Players shootingPlayer = singleImpactData.attacker;
            Players playerKilled = singleImpactData.victim;

            int weaponID = shotInfo.weaponID;

            HandleKill(shootingPlayer, playerKilled, weaponID);
        }

        private static void HandleKill(Players shooter, Players playerKilled, int weaponID)
        {
            if (PlayingInLobbyTheme())
                return;

            // This test is IsPlayerLocalTank, not the player-or-NPC test used for shots, and it
            // alone decides whether the kill is counted.
            bool shooterIsLocalPlayer = TankPropertiesList.IsPlayerLocalTank(shooter);

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS))
                Debug.Log("<color=blue>Handling kill: shooter is local player</color> : " + shooterIsLocalPlayer);

            // On a client, a remote shooter's non-hazard kill goes to listeners at once, without
            // touching the counters or loading assets.
            if (BoltNetwork.IsClient && !shooterIsLocalPlayer && weaponID != Hazard.weaponID)
            {
                OnTankKilled?.Invoke(shooterIsLocalPlayer, shooter, playerKilled, weaponID);
                return;
            }

            GetAllWeaponInstallations();

            // With no victim nothing is counted, but the event below is still raised.
            if (playerKilled != Players.NONE)
            {

                if (weapons.TryGetValue(weaponID, out WeaponInstallation wi))
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS))
                        Debug.Log("<color=blue>" + playerKilled + "</color> was killed by <color=yellow>" + shooter + "</color> with weapon <color=red>" + wi.weaponName + "</color>");

                    // Counts grow only for a local shooter using a weapon found among the assets.
                    if (shooterIsLocalPlayer)
                    {
                        IncreaseKills();
                        UpdateKilledByWeaponType(shooter, weaponID);
                    }
                }

                if (weaponID == Hazard.weaponID)
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS))
                        Debug.Log("<color=red>" + playerKilled + "was killed by a hazard</color>");
                }

            }

            // Raised once the totals count this kill, so listeners read them up to date.
            OnTankKilled?.Invoke(shooterIsLocalPlayer, shooter, playerKilled, weaponID);
        }

        private static void UpdateKilledByWeaponType(Players shootingPlayer, int weaponID)
        {
            // An existing entry is increased in place; a weapon's first kill adds an entry
            // starting at 1.
            if (killedByWeaponType.TryGetValue(weaponID, out Stats_Utils.IntStat weaponTypeStat))
            {
                weaponTypeStat.IncreaseStat();

                return;
            }

            Stats_Utils.IntStat intNewWeaponType = new Stats_Utils.IntStat(1);

            killedByWeaponType.Add(weaponID, intNewWeaponType);
        }

        private static void HandleShotInfo(ShotInfo shotInfo)
        {
            // A shot with no impacts returns here, before the missed count is recomputed; the next
            // shot with impacts brings that count up to date.
            if (shotInfo.impactData.Count == 0)
                return;

            int currentDamageDealt = 0;
            CheckImpactData(shotInfo.impactData, ref currentDamageDealt);

            // A shot counts as at most one hit however many impacts it has: impacts of 20 and 15
            // add 35 damage and a single hit.
            if (currentDamageDealt > 0)
            {
                IncreaseDamageDealt(currentDamageDealt);
                IncreaseShotsHit();
            }

            UpdateShotsMissed();

            // Each deadly impact of the shot is a kill.
            foreach (ImpactData.SingleData impact in shotInfo.impactData)
            {
                if (impact.deadlyImpact)
                    RegisterKill(shotInfo, impact);
            }

            PrintStats();
        }

        static void PrintStats()
        {
            if (!printStats)
                return;

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS))
            {
                Debug.Log("Shots Fired: " + numberOfShotsFired);
                Debug.Log("Shots Hit: " + numberOfShotsHit);
                Debug.Log("Shots Missed: " + numberOfShotsMissed);
                Debug.Log("Damage dealt: " + damageDealt);
                Debug.Log("Number of Kills: " + numberOfKills);
            }
        }

        static void CheckImpactData(List<ImpactData.SingleData> data, ref int damage)
        {
            foreach (var d in data)
            {
                damage += d.hitPoints;
            }
        }

        private static void IncreaseShotsFired(ShotInfo shotInfo)
        {
            if (weapons.TryGetValue(shotInfo.weaponID, out WeaponInstallation weapon))
            {
                // Barrel and superbarrel weapons count as barrel shots, and an ID missing from the
                // assets still counts as a shot fired.
                if (weapon.installationType == WeaponInstallation.InstallationTypeEnum.BARREL || weapon.installationType == WeaponInstallation.InstallationTypeEnum.SUPERBARREL)
                {
                    IncreaseBarrelShotsFired(shotInfo.player);
                }
            }

            numberOfShotsFired += 1;
        }

        public static string GetWeaponName(int weaponID)
        {
            if (weapons.TryGetValue(weaponID, out WeaponInstallation weapon))
            {
                return weapon.weaponName;
            }

            // Both name and key lookups return the text "Undefined" for an unknown ID.
            return "Undefined";
        }

        public static string GetWeaponKey(int weaponID)
        {
            if (weapons.TryGetValue(weaponID, out WeaponInstallation weapon))
            {
                return weapon.weaponKey;
            }

            return "Undefined";
        }

        private static void IncreaseShotsHit()
        {
            numberOfShotsHit += 1;
        }

        private static void IncreaseBarrelShotsFired(Players playerShooting)
        {
            numberOfBarrelShotsFired += 1;

            // Raised after the count; Achievement_Game uses it to track barrel shots for the
            // round.
            OnTankShotWithBarrel?.Invoke(playerShooting);
        }

        private static void IncreaseAddonShotsFired()
        {
            numberOfAddonShotsFired += 1;
        }

        private static void UpdateShotsMissed()
        {
            // Derived from the two totals instead of counted, so after each call it equals fired
            // minus hit.
            numberOfShotsMissed = numberOfShotsFired - numberOfShotsHit;
        }

        private static void IncreaseDamageDealt(int increaseAmount = 1)
        {
            damageDealt += increaseAmount;
        }

        private static void IncreaseKills(int increaseAmount = 1)
        {
            numberOfKills += increaseAmount;
        }
    }
}
