/*
 * Shows a live on-screen panel of gameplay counters read from static stats classes. Holding L and
 * pressing B toggles the panel. While the panel is active, Update rewrites the text every
 * updateFreq seconds, and Start writes it once at startup. WriteStats joins whichever of the four
 * sections are enabled, and each section is followed by a blank line.
 */
using System;
using TMPro;
using UnityEngine;
using Tanknarok.Stats;

namespace Tanknarok.Debugging
{
    public class Debug_Stats : MonoBehaviour
    {
        private string newLine = "\n";

        [SerializeField]
        GameObject parentObject;
        [SerializeField]
        TextMeshProUGUI textField;
        
        /// <summary>
        /// Inspector switches that decide which sections WriteStats includes. With all four off,
        /// the text field is set to an empty string.
        /// </summary>
        [SerializeField] bool showWeaponStats = true;
        [SerializeField] bool showTankStats = true;
        [SerializeField] bool showGameStats = true;
        [SerializeField] bool showICStats = true;

        /// <summary>
        /// Seconds between refreshes while the panel is shown. The default of 0.05 allows up to 20
        /// rewrites per second, and the frame rate limits it further.
        /// </summary>
        [SerializeField]
        float updateFreq = 0.05f;
        /// <summary>
        /// Time builds up only while the panel is active. Hiding the panel pauses this value rather
        /// than resetting it.
        /// </summary>
        private float timer;

        void Start()
        {
            WriteStats();
        }

        void Update()
        {
            // GetKey is true on every frame L is held, and GetKeyDown only on the frame B goes
            // down. So each press of B while L is held toggles the panel once.
            if(Input.GetKey(KeyCode.L) && Input.GetKeyDown(KeyCode.B))
            {
                parentObject.SetActive(!parentObject.activeSelf);
            }

            if(parentObject.activeSelf)
            {
                timer += Time.deltaTime;
                // The timer is reset to zero instead of reduced by updateFreq, so any leftover
                // time is dropped. With 0.05 and 30 ms frames, a refresh happens every second
                // frame, at 0.06 s.
                if(timer >= updateFreq)
                {
                    timer = 0f;
                    WriteStats();
                }
            }
        }

        private void WriteStats()
        {
            string content = "";
            if(showWeaponStats)
            {
                content += WriteWeaponStats() + newLine + newLine;
            }
            if(showTankStats)
            {
                content += WriteTankStats() + newLine + newLine;
            }
            if(showGameStats)
            {
                content += WriteGameStats() + newLine + newLine;
            }
            if(showICStats)
            {
                content += WriteICStats() + newLine + newLine;
            }
            // Assigning the whole string replaces everything shown before, so disabled sections
            // disappear on the next refresh.
            textField.text = content;
        }

        string WriteWeaponStats()
        {
            string shotsFired = "Number Of shots fired: " + Stats_Weapon.numberOfShotsFired;
            string shotsHit = "Number of shots hit: " + Stats_Weapon.numberOfShotsHit;
            string shotsMissed = "Number of shots missed: " + Stats_Weapon.numberOfShotsMissed;
            string damageDealt = "Damage dealt: " + Stats_Weapon.damageDealt;
            string kills = "Number of kills: " + Stats_Weapon.numberOfKills;

            // ShotInfo subscription totals are shown after a blank line inside the weapon section.
            string shotInfoSub = "TotalShotInfoSubscriptions: " + ShotInfo.totalShotInfoSubscriptions;
            string subShotSub = "TotalSubShotSubscriptions: " + ShotInfo.totalSubShotSubscriptions;
            

            return "WEAPON STATS:" + newLine + 
                    shotsFired + newLine + 
                    shotsHit + newLine + 
                    shotsMissed + newLine + 
                    damageDealt + newLine + 
                    kills + newLine + newLine + 
                    shotInfoSub + newLine +
                    subShotSub;
        }

        string WriteTankStats()
        {
            string honks = "Honk count: " + Stats_Tank.honkCount;

            return "TANK STATS: " + newLine + 
                    honks;
        }

        string WriteGameStats()
        {
            string matchesPlayed = "Matches played: " + Stats_Game.matchesPlayed;

            string matchesPlayedLocal = "Local matches played: " + Stats_Game.localMatchesPlayed;
            string matchesPlayedNetwork = "Online matches played: " + Stats_Game.onlineMatchesPlayed;

            string matchesWonNetwork = "Online matches won: " + Stats_Game.onlineMatchesWon;
            string matchesLostNetwork = "Online matches lost: " + Stats_Game.onlineMatchesLost;

            string perfectMatches = "Perfect matches: " + Stats_Game.perfectMatches;
            // Shows the count of played themes against the number of values declared in the Theme
            // enum. For example, it reads (3/5) when three of five themes have been played.
            string themesPlayed = "Played all themes: " + Stats_Game.allThemesPlayed + " (" + Stats_Game.themesPlayed.Count + "/" + Enum.GetValues(typeof(Theme)).Length + ")";

            return "GAME STATS: " + newLine + 
                    matchesPlayed + newLine +
                    matchesPlayedLocal + newLine +
                    matchesPlayedNetwork + newLine +
                    matchesWonNetwork + newLine +
                    matchesLostNetwork + newLine +
                    perfectMatches + newLine +
                    themesPlayed;
        }

        string WriteICStats()
        {
            // Each line reads one InteractableColliderType counter through
            // Stats_InteractableCollider.GetStat.
            string snowTrucks = "Broken snowtanks: " + Stats_InteractableCollider.GetStat(InteractableColliderType.FROSTY);
            string outhouses = "Broken outhouses: " + Stats_InteractableCollider.GetStat(InteractableColliderType.OUTHOUSE);
            string urnes = "Broken coin pots: " + Stats_InteractableCollider.GetStat(InteractableColliderType.URNE_COIN);
            string bumpers = "Bumpers bumped: " + Stats_InteractableCollider.GetStat(InteractableColliderType.BUMPER);
            string drones = "Drones stunned: " + Stats_InteractableCollider.GetStat(InteractableColliderType.DRONE);

            return "INTERACTABLE COLLIDER STATS: " + newLine +
                    snowTrucks + newLine +
                    outhouses + newLine +
                    urnes + newLine +
                    bumpers + newLine +
                    drones;
        }
    }
}
