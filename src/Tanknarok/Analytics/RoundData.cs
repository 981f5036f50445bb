/*
 * Tracks the statistics of one round: level name, start time, duration, kill counts, a per-player
 * score array and the winner. The default constructor resets the fields and subscribes
 * RegisterKill to the static Stats_Weapon.OnTankKilled event, so that instance counts kills until
 * Terminate unsubscribes it. The copy constructor builds a snapshot that does not subscribe to
 * anything. SetWinner finds the winner by comparing the stored score array with a ScoreList.
 */
using System.Collections.Generic;
using Tanknarok.Stats;
using UnityEngine;

namespace Tanknarok.Analytics
{
    public class RoundData
    {
        public string levelName;
        public float startTimeStamp;
        public float duration;
        public int numberOfPlayers;
        public int playerKills;
        public int hazardKills;
        public int[] score;
        public Players winner;

        /// <summary>
        /// Maps weapon ID to kill count; a weapon only gets an entry once it has scored a kill.
        /// </summary>
        public Dictionary<int, int> killsByWeapon = new Dictionary<int, int>
        {
        };

        public RoundData()
        {
            ClearRoundData();
            // The static event holds a reference to this instance until Terminate runs, so the
            // instance keeps counting kills until then.
            Stats_Weapon.OnTankKilled += RegisterKill;
        }

        public RoundData(RoundData roundData)
        {
            levelName = roundData.levelName;
            duration = roundData.duration;
            numberOfPlayers = roundData.numberOfPlayers;
            playerKills = roundData.playerKills;
            hazardKills = roundData.hazardKills;
            score = roundData.score;
            winner = roundData.winner;
            // The dictionary is copied, so later kills on the source leave the snapshot unchanged;
            // the score array is assigned by reference and is shared with the source.
            killsByWeapon = new Dictionary<int, int>(roundData.killsByWeapon);
        }

        public void Terminate()
        {
            Stats_Weapon.OnTankKilled -= RegisterKill;
        }

        public void ClearRoundData()
        {
            levelName = "";
            startTimeStamp = Time.time;
            playerKills = 0;
            hazardKills = 0;
            killsByWeapon.Clear();
            // One slot per player index, four in all.
            score = new int[4];
        }

        public float GetRoundDuration()
        {
            // Updates the duration field as well as returning the value, so a copy made afterwards
            // carries it.
            duration = Time.time - startTimeStamp;
            return duration;
        }

        // Kill Count
        public void RegisterKill(bool localPlayer, Players shooter, Players target, int weaponID)
        {
            // Kills reported with localPlayer false are ignored entirely.
            if (!localPlayer)
                return;

            // A kill with Hazard.weaponID goes only to hazardKills; it adds nothing to playerKills
            // or the per-weapon table.
            if (weaponID != Hazard.weaponID)
            {
                RegisterKillByWeapon(weaponID);
                playerKills++;
            }
            else
            {
                RegisterKillByHazard();
            }
        }

        private void RegisterKillByHazard()
        {
            hazardKills++;
        }

        private void RegisterKillByWeapon(int weaponID)
        {
            // For example, two kills with weapon 3 first add entry 3 with value 1, then raise it
            // to 2.
            if (killsByWeapon.ContainsKey(weaponID))
                killsByWeapon[weaponID]++;
            else
            {
                killsByWeapon.Add(weaponID, 1);
            }
        }


        public void SetWinner(ScoreList scoreList)
        {
            // The winner is the first index whose stored score differs from the list. For example,
            // score {1,0,0,0} against list {1,2,0,0} gives (Players)1. If no index differs, the
            // winner is NONE.
            for (int i = 0; i < scoreList.Variable.Count; i++)
            {
                if (score[i] != scoreList.Variable[i])
                {
                    winner = (Players) i;
                    return;
                }
            }

            winner = Players.NONE;
        }
    }
}
