/*
 * Maps an XP level index to the XP needed for that level: level 2 needs 5000, and any index past
 * the last, such as 25, gets the final 20000.
 */
using UnityEngine;

namespace Tanknarok.Progression
{
    public class ProgressionTargets : MonoBehaviour
    {
        static int[] targets = { 2000, 3500, 5000, 6500, 7500, 8500, 9500, 10500, 11500, 12500, 13500, 14500, 15500, 16500, 17500, 18000, 18500, 19000, 19500, 20000 };

        public static int GetXPTarget(int currentXPLevel)
        {
            if(currentXPLevel >= targets.Length)
            {
                //set end level
                return targets[targets.Length - 1];
            }
            return targets[currentXPLevel];
        }
    }
}
