/*
 * Keeps a saved count of interactions for each InteractableColliderType, counting only
 * interactions by the local player or a local NPC tank. Initialize loads each count from
 * PlayerPrefsUtils under the enum value's name, UpdateICStat increments one count and raises
 * OnInteractableColliderInteraction, and Terminate writes every entry back under the same names.
 * Initialize should run before any update, because an entry created on demand starts at 0 and
 * Terminate would then store that count over the saved one.
 */
using System;
using System.Collections.Generic;

namespace Tanknarok.Stats
{
    public class Stats_InteractableCollider
    {
        /// <summary>
        /// Receives the type and its count after the increment, so a saved count of 4 is reported
        /// as 5.
        /// </summary>
        public static Action<InteractableColliderType, int> OnInteractableColliderInteraction;
        
        public static void Initialize()
        {
            // A second call (the scene loaded again) reloads the saved counts over the entries.
            foreach (InteractableColliderType et in Enum.GetValues(typeof(InteractableColliderType)))
            {
                // The default of 0 makes a type that was never saved start at zero.
                int startValue = PlayerPrefsUtils.GetInt(et.ToString(), 0);
                brokenInteractableColliders[et] = new Stats_Utils.IntStat(startValue);
            }
        }
        
        public static void Terminate()
        {
            // Only types with an entry are saved; after Initialize that is every enum value.
            foreach (InteractableColliderType key in brokenInteractableColliders.Keys)
            {
                PlayerPrefsUtils.SetInt(key.ToString(), brokenInteractableColliders[key].stat);
            }
        }
        
        public static void UpdateICStat(InteractableColliderType ICtype, Players player)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS))
            {
                UnityEngine.Debug.Log("Update IC Stat: " + ICtype);
            }

            // Tanks that fail this check change no count and raise no event.
            if (TankPropertiesList.IsPlayerOrNpcLocalTank(player))
            {
                // This handles an update that arrives before any entry exists for the type; the
                // new entry starts at 0 before the increment.
                if (!CheckIfICtypeExists(ICtype))
                {
                    CreateNewType(ICtype);
                }
                IncreaseTypeValue(ICtype);
                PrintStat(ICtype);
            }
        }
        
        /// <summary>
        /// A type with no entry reads as 0, the same as a zero count.
        /// </summary>
        public static int GetStat(InteractableColliderType ICtype)
        {
            Stats_Utils.IntStat intStat = null;
            if (brokenInteractableColliders.TryGetValue(ICtype, out intStat))
            {
                return intStat.stat;
            }
            return 0;   
        }
        
        private static bool CheckIfICtypeExists(InteractableColliderType ICtype)
        {
            return brokenInteractableColliders.ContainsKey(ICtype);
        }
        
        private static void CreateNewType(InteractableColliderType ICtype)
        {
            brokenInteractableColliders.Add(ICtype, new Stats_Utils.IntStat());
        }
        
        private static void IncreaseTypeValue(InteractableColliderType ICtype)
        {
            Stats_Utils.IntStat intStat;
            if (brokenInteractableColliders.TryGetValue(ICtype, out intStat))
            {
                intStat.IncreaseStat();
                OnInteractableColliderInteraction?.Invoke(ICtype, intStat.stat);
            }
        }
        
        private static void PrintStat(InteractableColliderType ICtype)
        {
            Stats_Utils.IntStat intStat;
            if (brokenInteractableColliders.TryGetValue(ICtype, out intStat) && TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS))
            {
                UnityEngine.Debug.Log(ICtype.ToString() + ": " + intStat.stat);
            }
        }
        
        /// <summary>
        /// All methods share this dictionary, and IncreaseStat changes the stored IntStat objects
        /// in place.
        /// </summary>
        private static Dictionary<InteractableColliderType, Stats_Utils.IntStat> brokenInteractableColliders = new Dictionary<InteractableColliderType, Stats_Utils.IntStat>();
    }
}
