/*
 * Connects one tank to the network once its TankBehaviour finishes initializing. On the host, or
 * in single player, each hit-point damage the tank takes becomes a TankHealthChangeEvent sent to
 * everyone. Clients get TankDamageStrategy_None and report no damage of their own. Honks are
 * relayed by the host to the other peers with the id of the connection that owns the tank. Every
 * instance listens globally, so each handler first filters events by the tank's player id.
 */
using Bolt;
using UnityEngine;

namespace Tanknarok.Network
{
    [RequireComponent(typeof(TankBehaviour))]
    public class Network_TankBehaviour : GlobalEventListener
    {
        TankBehaviour tankBehaviour;
        BoltConnection boltConnection;
        bool boltConnectionInitialized = false;
        BoltEntity entity;

        void Awake()
        {
            tankBehaviour = GetComponent<TankBehaviour>();
            tankBehaviour.OnInitializeDone += Initialize;
        }

        void OnDestroy()
        {
            tankBehaviour.OnInitializeDone -= Initialize;
        }

        public void Initialize()
        {
            // In single player both handlers are hooked, the same as on a host.
            if (BoltNetwork.IsSinglePlayer)
            {
                tankBehaviour.OnHonk += TriggerHonkEvent;
                tankBehaviour.OnDamageTaken += CreateHealthChangeEvent;
            }
            else if (BoltNetwork.IsConnected)
            {
                tankBehaviour.OnHonk += TriggerHonkEvent;

                if (BoltNetwork.IsServer)
                {
                    tankBehaviour.OnDamageTaken += CreateHealthChangeEvent;
                }
                else if (BoltNetwork.IsClient)
                {
                    // Clients swap in TankDamageStrategy_None and send no health events; their
                    // tank health is then set from the host's TankHealthChangeEvent.
                    tankBehaviour.SetDamageStrategy(new TankDamageStrategy_None());
                }
            }
        }

        public override void BoltShutdownBegin(AddCallback registerDoneCallback)
        {
            // Removing a handler that was never added does nothing, so both can be unsubscribed
            // whichever branch Initialize took.
            tankBehaviour.OnDamageTaken -= CreateHealthChangeEvent;
            tankBehaviour.OnHonk -= TriggerHonkEvent;
        }

        void CreateHealthChangeEvent(Damage damage)
        {
            if(damage.damageType == Damage.DamageType.HITPOINT)
            {
                TankHealthChangeEvent evnt = TankHealthChangeEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);
                evnt.OldHealth = tankBehaviour.OldHealth;
                evnt.HealthChange = (int)damage.HitPoints;
                evnt.PlayerID = (int)tankBehaviour.Player;
                evnt.Send();
            }
        }

        public override void OnEvent(TankHealthChangeEvent evnt)
        {
            if (evnt.PlayerID == (int)tankBehaviour.Player)
            {
                if (tankBehaviour.TankProperties != null)
                {
                    // Health is first set back to the host's value from before the hit, and the
                    // change is applied on top of it. Whatever health the client held locally is
                    // overwritten.
                    tankBehaviour.TankProperties.Health = evnt.OldHealth;
                    tankBehaviour.Health = tankBehaviour.TankProperties.Health;
                    tankBehaviour.ChangeHealth(evnt.HealthChange);

                    if (tankBehaviour.CheckHealth())
                    {
                        tankBehaviour.DestroyActor(false);
                    }
                }
                else
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKS))
                    {
                        Debug.Log("<color=red>" + "Tank hasn't been initialized yet - unable to perform " + "</color>" +
                                  "<color=blue>" + "TankHealthChangeEvent" + "</color>");
                    }
                }
            }
        }

        void TriggerHonkEvent()
        {
            if (BoltNetwork.IsServer)
            {
                TankHonkEvent evnt = TankHonkEvent.Create(GlobalTargets.Others);
                evnt.PlayerID = (int)tankBehaviour.Player;
                // The owning connection is looked up once and cached. A null result, for a tank
                // without a client connection, is cached too and is sent as source 99.
                if (!boltConnectionInitialized)
                {
                    boltConnection = NetworkPlayerObjectRegistry.GetNetworkPlayerConnection(GetComponent<TankBehaviour>());
                    boltConnectionInitialized = true;
                }
                if (boltConnection != null)
                {
                    evnt.ClientFireSource = (int)boltConnection.ConnectionId;
                }
                else
                {
                    evnt.ClientFireSource = 99;
                }

                evnt.Send();
            }
        }

        public override void OnEvent(TankHonkEvent evnt)
        {
            // The client whose own connection is the honk's source skips the event. Among all
            // tanks, only the one with the matching player id honks.
            if (evnt.ClientFireSource != (int)Network_ConnectionManager.MyConnection.ConnectionId && evnt.PlayerID == (int)tankBehaviour.Player)
            {
                tankBehaviour.Honk(true);
            }
        }
    }
}
