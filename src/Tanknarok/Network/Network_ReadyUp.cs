/*
 * Mirrors ready-up toggles between host and clients. A local toggle on the host is broadcast to
 * everyone. On a client, a toggle is sent to the host only for players in tankList.LocalPlayers,
 * tagged with the client's connection id as EventTriggerSource. The host applies incoming toggles
 * and relays them to every other connection with the same source tag, and clients drop events that
 * carry their own id. Toggles applied from network events pass fromNetworkEvent as true, which
 * stops OnReadyToggle from sending them again.
 */
using Bolt;
using UnityEngine;

namespace Tanknarok.Network
{
    [RequireComponent(typeof(ReadyUpManager))]
    public class Network_ReadyUp : GlobalEventListener
    {
        ReadyUpManager readyUpManager;

        [SerializeField]
        TankPropertiesList tankList;

        void Start()
        {
            readyUpManager = GetComponent<ReadyUpManager>();
        }

        public override void BoltStartBegin()
        {
            // These handlers are added at Bolt start and removed in BoltShutdownBegin, so toggles
            // are forwarded only while a session is running. OnAllReady is hooked on the host
            // alone.
            readyUpManager.OnReadyUpToggle += OnReadyToggle;

            if (BoltNetwork.IsServer)
            {
                readyUpManager.OnAllReady += OnAllReady;
            }
        }

        public override bool PersistBetweenStartupAndShutdown()
        {
            return true;
        }

        public override void BoltShutdownBegin(AddCallback registerDoneCallback)
        {
            readyUpManager.OnReadyUpToggle -= OnReadyToggle;

            if (BoltNetwork.IsServer)
            {
                readyUpManager.OnAllReady -= OnAllReady;
            }
        }

        public override void Connected(BoltConnection connection)
        {
            if (BoltNetwork.IsServer)
            {
                // Brings a newly connected client up to date by sending it the ready state of
                // every player who is already ready. Players who are not ready get no event.
                foreach (ReadyUpManager.ReadyUpObject playerReadyObject in readyUpManager.AllPlayerReadyObjects.Values)
                {
                    if (playerReadyObject.Ready)
                    {
                        SendReadyUpEvent(connection, playerReadyObject.Player, playerReadyObject.Ready);
                    }
                }
            }
            base.Connected(connection);
        }
        
        void OnReadyToggle(Players player, bool isReady, bool fromNetworkEvent)
        {
            // Returning when fromNetworkEvent is set keeps a relayed toggle from being sent out
            // again by whichever peer applied it.
            if (!BoltNetwork.IsRunning || fromNetworkEvent)
            {
                return;
            }

            if (BoltNetwork.IsServer)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
                {
                    Debug.Log("Server send ReadyUpEvent to all Clients");
                }

                SendReadyUpEvent(GlobalTargets.Everyone, player, isReady);
            }
            else if (BoltNetwork.IsClient && tankList.LocalPlayers.Contains(player))
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
                {
                    Debug.Log("Client send ReadyUpEvent to server");
                }

                if (Network_ConnectionManager.MyConnection != null)
                {
                    SendReadyUpEvent(GlobalTargets.OnlyServer, player, isReady, (int)Network_ConnectionManager.MyConnection.ConnectionId);
                }
            }
        }

        void OnAllReady()
        {
            AllReadyEvent allReadyEvent = AllReadyEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);
            allReadyEvent.Send();
        }

        public override void OnEvent(ReadyUpEvent evnt)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("Recieving ReadyUpEvent from: " + (Players) evnt.Player);
            }

            // A client recognises the echo of its own toggle by its connection id in
            // EventTriggerSource and skips it, because it already applied that toggle locally.
            if (BoltNetwork.IsClient && (int)Network_ConnectionManager.MyConnection.ConnectionId == evnt.EventTriggerSource)
            {
                return;
            }

            readyUpManager.ToggleReady((Players) evnt.Player, evnt.Ready, true);

            if (BoltNetwork.IsServer)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
                {
                    Debug.Log("Server recieved player ready event - spread the word!");
                }

                foreach (BoltConnection connection in Network_ConnectionManager.Connections)
                {
                    // The connection that raised the event is skipped. The original source id is
                    // passed on so each client can still recognise its own toggle.
                    if (connection != evnt.RaisedBy)
                    {
                        SendReadyUpEvent(connection, (Players)evnt.Player, evnt.Ready, evnt.EventTriggerSource);
                    }
                }
            }
        }

        /// <summary>
        /// 99 is the default source for events the host originates itself.
        /// </summary>
        void SendReadyUpEvent(GlobalTargets targets, Players player, bool ready, int eventTriggerSource = 99)
        {
            ReadyUpEvent readyEvent = ReadyUpEvent.Create(targets, ReliabilityModes.ReliableOrdered);
            readyEvent.Player = (int)player;
            readyEvent.Ready = ready;
            readyEvent.EventTriggerSource = eventTriggerSource;
            readyEvent.Send();

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("Send ReadyUpEvent");
            }
        }

        void SendReadyUpEvent(BoltConnection target, Players player, bool ready, int eventTriggerSource = 99)
        {
            ReadyUpEvent readyEvent = ReadyUpEvent.Create(target, ReliabilityModes.ReliableOrdered);
            readyEvent.Player = (int)player;
            readyEvent.Ready = ready;
            readyEvent.EventTriggerSource = eventTriggerSource;
            readyEvent.Send();

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.Log("Send ReadyUpEvent");
            }
        }
    }
}
