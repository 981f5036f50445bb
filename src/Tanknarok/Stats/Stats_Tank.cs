/*
 * Counts honks by the local player or a local NPC tank, loading the total at Initialize and saving
 * it under honkKey at Terminate.
 */
using System;

namespace Tanknarok.Stats
{
    public class Stats_Tank
    {
        public static int honkCount;
        /// <summary>
        /// Carries no value, so handlers read honkCount, which already includes the new honk.
        /// </summary>
        public static Action OnHonkCountUpdated;
        
        public static void Initialize()
        {
            honkCount = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.honkKey, 0);
        }
        
        public static void Terminate()
        {
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.honkKey, honkCount);
        }

        public static void OnHonk(Players honkingPlayer)
        {
            if (TankPropertiesList.IsPlayerOrNpcLocalTank(honkingPlayer))
            {
                honkCount++;
                OnHonkCountUpdated?.Invoke();
            }
        }
    }
}
