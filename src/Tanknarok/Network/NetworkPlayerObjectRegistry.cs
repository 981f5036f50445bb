/*
 * Keeps one process-wide static list of NetworkPlayerObject entries: the host's entry, created
 * with a null connection, and entries for client connections. Creation stores each client entry in
 * its BoltConnection's UserData, which GetNetworkPlayer reads back with a cast. Lookups by tank,
 * player slot or nickname instead scan the list in order and return the first match, or null when
 * none matches. ClearAll empties the list but does not touch UserData on any connection.
 */
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UnityEngine;

namespace Tanknarok.Network
{
    public class NetworkPlayerObjectRegistry
    {
        private static List<NetworkPlayerObject> players = new List<NetworkPlayerObject>();
        public static NetworkPlayerObject LocalConnection { get; set; }
        public static Dictionary<Players, NetworkPlayerObject> Connections = new Dictionary<Players, NetworkPlayerObject>();

        /// <summary>
        /// Both CreateServerPlayer and CreateClientPlayer use this, and a null connection marks the
        /// host's entry. Storing the entry in connection.UserData lets
        /// GetNetworkPlayer(BoltConnection) find it without a scan. Duplicates are not checked: two
        /// calls for one connection add two entries, and the second call overwrites UserData.
        /// </summary>
        static NetworkPlayerObject CreatePlayer(BoltConnection connection)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            {
                if (connection != null)
                {
                    Debug.Log("<color=red>" + "Create Network Player, connection: " + "</color>" + connection);
                }
                else
                {
                    Debug.Log("<color=red>" + "Create Server Player" + "</color>");
                }
            }

            NetworkPlayerObject player = new NetworkPlayerObject(connection);

            if (player.connection != null)
            {
                player.connection.UserData = player;
            }

            players.Add(player);

            return player;
        }

        /// <summary>
        /// Only the first entry with a matching connection is removed. The loop must break right
        /// after Remove, because enumerating a List after changing it throws
        /// InvalidOperationException. A connection with no entry leaves the list unchanged.
        /// </summary>
        public static void RemovePlayer(BoltConnection connection)
        {
            NetworkPlayerObject player = null;
            foreach (NetworkPlayerObject networkPlayer in players)
            {
                if (networkPlayer.connection == connection)
                {
                    player = networkPlayer;
                    players.Remove(player);
                    break;
                }
            }
        }
        
        /// <summary>
        /// This matches on the tank's player slot and reads tankBehaviour.Player without a null
        /// check. Every entry scanned before the match therefore needs tankBehaviour assigned.
        /// </summary>
        public static void RemovePlayer(Players player)
        {
            foreach (NetworkPlayerObject netPlayer in players)
            {
                if (netPlayer.tankBehaviour.Player == player)
                {
                    players.Remove(netPlayer);
                    break;
                }
            }
        }

        public static IEnumerable<NetworkPlayerObject> AllPlayers => players;
        public static List<NetworkPlayerObject> AllPlayersList => players;

        /// <summary>
        /// First throws InvalidOperationException when no entry has IsServer set, for example right
        /// after ClearAll.
        /// </summary>
        public static NetworkPlayerObject ServerPlayer => players.First(player => player.IsServer);

        public static void ClearAll()
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            {
                Debug.Log("Clear all Network Players Objects");
            }

            players.Clear();
        }

        public static NetworkPlayerObject CreateServerPlayer()
        {
            return CreatePlayer(null);
        }

        public static NetworkPlayerObject CreateClientPlayer(BoltConnection connection)
        {
            return CreatePlayer(connection);
        }
        
        public static NetworkPlayerObject GetNetworkPlayer(BoltConnection connection)
        {
            // A null connection stands for the host and resolves to ServerPlayer. Otherwise the
            // cast depends on CreatePlayer having set UserData, and it yields null when UserData
            // is null.
            return connection == null ? ServerPlayer : (NetworkPlayerObject) connection.UserData;
        }

        public static NetworkPlayerObject GetNetworkPlayer(TankBehaviour tankBehaviour)
        {
            NetworkPlayerObject player = null;
            foreach (NetworkPlayerObject netPlayer in players)
            {
                if (netPlayer.tankBehaviour == tankBehaviour)
                {
                    player = netPlayer;
                    break;
                }
            }

            return player;
        }

        public static BoltConnection GetNetworkPlayerConnection(Players player)
        {
            BoltConnection connection = null;
            foreach (NetworkPlayerObject netPlayer in players)
            {
                if (netPlayer.tankBehaviour.Player == player)
                {
                    connection = netPlayer.connection;
                    break;
                }
            }

            return connection;
        }

        public static BoltConnection GetNetworkPlayerConnection(TankBehaviour tankBehaviour)
        {
            BoltConnection connection = null;
            foreach (NetworkPlayerObject netPlayer in players)
            {
                if (netPlayer.tankBehaviour == tankBehaviour)
                {
                    connection = netPlayer.connection;
                    break;
                }
            }

            return connection;
        }
        /// <summary>
        /// Entries without a connection are skipped, so the host's entry never matches. A nickname
        /// held only by the host returns null, and with duplicate nicknames the earliest client
        /// entry in the list wins.
        /// </summary>
        public static BoltConnection GetNetworkPlayerConnection(string nickname)
        {
            BoltConnection connection = null;
            foreach (NetworkPlayerObject netPlayer in players)
            {
                if (netPlayer.tankBehaviour.TankProperties.Nickname == nickname && netPlayer.connection != null)
                {
                    connection = netPlayer.connection;
                    break;
                }
            }

            return connection;
        }
    }
}
