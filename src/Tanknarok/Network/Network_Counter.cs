/*
 * Links the local CountdownUI to the network. On the host, the countdown-start callback becomes a
 * reliable, ordered StartCountdownEvent sent to every peer. Clients turn off their own start
 * countdown and wait for that event instead. Persisting between Bolt startup and shutdown keeps
 * this listener across sessions, and the host removes its handler when shutdown begins.
 */
using Bolt;
using UdpKit;
using UnityEngine;

namespace Tanknarok.Network
{
    [RequireComponent(typeof(CountdownUI))]
    public class Network_Counter : GlobalEventListener
    {
        CountdownUI counter;

        void Start()
        {
            counter = GetComponent<CountdownUI>();
        }

        public override bool PersistBetweenStartupAndShutdown()
        {
            return true;
        }

        public override void BoltStartDone()
        {
            if (BoltNetwork.IsServer)
            {
                counter.OnStartCountdown += TriggerCountdownEvent;
                counter.UseStartCountdown = true;
            }
            else if (BoltNetwork.IsClient)
            {
                // Clients do not start the countdown themselves; it arrives with the host's
                // StartCountdownEvent.
                counter.UseStartCountdown = false;
            }
        }

        public override void BoltShutdownBegin(AddCallback registerDoneCallback)
        {
            if (BoltNetwork.IsServer)
            {
                counter.OnStartCountdown -= TriggerCountdownEvent;
            }
        }

        void TriggerCountdownEvent(float spawnTime, float delay, int numOfPlayers)
        {
            if (BoltNetwork.IsServer)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                {
                    Debug.Log("<color=yellow>" + "TriggerCountdownEvent" + "</color>");
                }

                StartCountdownEvent startCountdownEvent = StartCountdownEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);
                startCountdownEvent.SpawnTime = spawnTime;
                startCountdownEvent.Delay = delay;
                // Stamps the event with the host's network time at the moment it is sent.
                startCountdownEvent.TimeStamp = BoltNetwork.ServerTime;
                startCountdownEvent.NumberOfPlayers = numOfPlayers;
                startCountdownEvent.Send();
            }
        }
    }
}
