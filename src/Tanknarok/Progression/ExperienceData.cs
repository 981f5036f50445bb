/*
 * Holds one match's XP by source; GetTotal sums all seven fields, so a field left at zero adds
 * nothing.
 */
using UnityEngine;

namespace Tanknarok.Progression
{
    public class ExperienceData
    {
        public int time;
        public int matchFinished;
        public int matchWon;
        public int roundsWon;
        public int firstWinOfTheDay;
        public int firstMatchOfTheDay;
        public int kill;

        public int GetTotal()
        {
            return time + matchFinished + matchWon + roundsWon + firstWinOfTheDay + firstMatchOfTheDay + kill;
        }
    }
}
