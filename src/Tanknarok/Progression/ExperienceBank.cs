/*
 * Fixed XP amounts awarded per event, plus a per-second rate for match time.
 */
using UnityEngine;

namespace Tanknarok.Progression
{
    public class ExperienceBank : MonoBehaviour
    {
        static float perSecond = 3;

        public static int matchFinished = 150;
        public static int matchWon = 500;
        public static int roundWon = 50;
        public static int firstWinOfTheDay = 1500;
        public static int firstMatchOfTheDay = 300;
        public static int kill = 50;

        static int leaverPenaltyPercent = 75;

        /// <summary>
        /// Floors duration times three: 61.5 seconds gives 184.5, and so 184 XP.
        /// </summary>
        public static int GetTimeXP(float duration)
        {
            return Mathf.FloorToInt(duration * perSecond);
        }
    }
}
