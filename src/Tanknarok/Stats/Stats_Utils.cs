/*
 * Defines small mutable stat holders; Stats_InteractableCollider keeps an IntStat for each type
 * and increments it in place.
 */
using UnityEngine;

namespace Tanknarok.Stats
{
    public class Stats_Utils : MonoBehaviour
    {
        public class IntStat
        {
            public IntStat(int initialStat = 0)
            {
                this.stat = initialStat;
            }
    
            public void IncreaseStat(int amount = 1)
            {
                // The count is capped at 999999999, so once it reaches that value further
                // increases leave it unchanged.
                stat = Mathf.Min(stat + amount, 999999999);
            }
            
            public int stat;
        }
        
        public class FloatStat
        {
            public FloatStat(float initialStat = 0f)
            {
                this.stat = initialStat;
            }
        
            public float stat;
        }
    }
}
