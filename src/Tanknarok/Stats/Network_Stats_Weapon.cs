/*
 * Relays weapon kill statistics from the server to the other peers over Bolt. Initialize hooks a
 * static handler to Stats_Weapon.OnTankKilled and Terminate removes it. On the server the handler
 * sends a reliable, ordered KillStatsEvent, and each receiving peer records the kill through
 * Stats_Weapon.RegisterKill in OnEvent.
 */
using UnityEngine;

namespace Tanknarok.Stats
{
    public class Network_Stats_Weapon : Bolt.GlobalEventListener
    {
        /// <summary>
        /// Returning true keeps this listener alive across Bolt shutdown and startup.
        /// </summary>
        public override bool PersistBetweenStartupAndShutdown() { return true; }

        public static void Initialize()
        {
            // Pair each call with Terminate, or the handler is subscribed twice and each kill is
            // sent twice.
            Stats_Weapon.OnTankKilled += OnTankKilled;
        }

        public static void Terminate()
        {
            Stats_Weapon.OnTankKilled -= OnTankKilled;
        }

        static void OnTankKilled(bool playerIsLocalPlayer, Players shooter, Players target, int weaponId) 
        {
            // Clients send nothing, so only the server's view of a kill is broadcast.
            if (BoltNetwork.IsServer)
            {
                if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL)) Debug.Log("<color=green>Sending Kill event</color>");

                // The server recorded the kill before raising OnTankKilled, so only the other peers
                // record it through OnEvent.
                KillStatsEvent ev = KillStatsEvent.Create(Bolt.GlobalTargets.Others, Bolt.ReliabilityModes.ReliableOrdered);
                // Enums travel as ints and are cast back in OnEvent.
                ev.PlayerShooting = (int)shooter;
                ev.PlayerKilled = (int)target;
                ev.WeaponID = weaponId;
                ev.Send();
            }
        }

        /// <summary>
        /// Runs on every client with the same shooter, target and weapon, keeping kill stats
        /// consistent.
        /// </summary>
        public override void OnEvent(KillStatsEvent evnt)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL)) Debug.Log("<color=blue>Recieved OnKillStatsEvent</color>");
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL)) Debug.Log("<color=red> Register Kill from Bolt Event: </color>" + (Players)evnt.PlayerShooting + " --> " +  (Players)evnt.PlayerKilled );
            Stats_Weapon.RegisterKill((Players)evnt.PlayerShooting, (Players)evnt.PlayerKilled, evnt.WeaponID);
        }
    }
}
