/*
 * Computes the XP earned in a match once analytics registers its data, and hands the breakdown to
 * OnExperienceGathered. Each match gets a fresh ExperienceData. Online matches add round and match
 * win XP, while single-player matches get only time, completion, first-match and kill XP. The
 * first-of-the-day flags are static and nothing here sets them back, so each bonus is paid once
 * per run of the app.
 */
using Tanknarok.Analytics;
using UnityEngine;

namespace Tanknarok.Progression
{

    public class ExperienceManager : MonoBehaviour
    {
        ExperienceData experienceEarned;

        static bool firstWinOfTheDay = true;
        static bool firstMatchOfTheDay = true;


        public System.Action<ExperienceData> OnExperienceGathered;

        void Start()
        {
            Analytics_Manager.OnMatchDataRegistered += OnMatchRegistered;
        }

        private void OnDestroy()
        {
            Analytics_Manager.OnMatchDataRegistered -= OnMatchRegistered;
        }

        void OnMatchRegistered(MatchData matchData)
        {
            experienceEarned = new ExperienceData();

            if (matchData.onlineMatch)
            {
                GetExperienceFromOnlineMatch(ref matchData);
            }
            else
            {
                GetExperienceFromSinglePlayerMatch(ref matchData);
            }
        }

        void GetExperienceFromOnlineMatch(ref MatchData matchData)
        {
            experienceEarned.time = ExperienceBank.GetTimeXP(matchData.duration);

            experienceEarned.kill = matchData.playerKills;
            experienceEarned.matchFinished = ExperienceBank.matchFinished;

            CalculateWinExperience(ref matchData);
            CheckFirstMatchOftheDay();
            // Runs last and sets kill to kills times 50, so 3 kills give 150 XP.
            GetExperienceFromKills(ref matchData);

            OnExperienceGathered?.Invoke(experienceEarned);
        }

        void GetExperienceFromSinglePlayerMatch(ref MatchData matchData)
        {
            experienceEarned.time = ExperienceBank.GetTimeXP(matchData.duration);
            experienceEarned.matchFinished = ExperienceBank.matchFinished;

            CheckFirstMatchOftheDay();
            GetExperienceFromKills(ref matchData);

            OnExperienceGathered?.Invoke(experienceEarned);
        }

        void CheckFirstMatchOftheDay()
        {
            if(firstMatchOfTheDay)
            {
                experienceEarned.firstMatchOfTheDay = ExperienceBank.firstMatchOfTheDay;
                firstMatchOfTheDay = false;
            }
        }

        void GetExperienceFromKills(ref MatchData matchData)
        {
            experienceEarned.kill = matchData.playerKills * ExperienceBank.kill;
        }
        
        void CalculateWinExperience(ref MatchData matchData)
        {
            int rounds = 0;

            foreach(var round in matchData.GetAllRoundData())
            {
                // Counts the rounds won by a local player or NPC tank; two such rounds give 100
                // XP.
                if (TankPropertiesList.IsPlayerOrNpcLocalTank(round.winner))
                    rounds++;
            }

            experienceEarned.roundsWon = ExperienceBank.roundWon * rounds;

            // A local match winner gets 500 XP, and the first such win of the run adds another
            // 1500.
            if (TankPropertiesList.IsPlayerOrNpcLocalTank(matchData.winner))
            {
                experienceEarned.matchWon = ExperienceBank.matchWon;

                if(firstWinOfTheDay)
                {
                    experienceEarned.firstWinOfTheDay = ExperienceBank.firstWinOfTheDay;
                    firstWinOfTheDay = false;
                }
            }
        }
    }
}
