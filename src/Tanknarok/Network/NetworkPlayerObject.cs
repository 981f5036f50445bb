using Bolt;
using UnityEngine;

namespace Tanknarok.Network
{
    /// <summary>
    /// Holds one player's seat: an optional connection plus the tank entity and its TankBehaviour,
    /// which are both filled in by the first successful Spawn call.
    /// </summary>
    public class NetworkPlayerObject
    {
        /// <summary>
        /// A null connection marks a player with no remote link, and both IsServer and IsClient are
        /// derived from that alone.
        /// </summary>
        public BoltConnection connection;
        public bool IsServer => connection == null;
        public bool IsClient => connection != null;
        public BoltEntity tank;
        public TankBehaviour tankBehaviour;

        public NetworkPlayerObject(BoltConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Builds a TankSettings token, instantiates the tank prefab that matches playerType, then
        /// gives control to the host or to the remote connection; if a tank already exists, it is
        /// returned unchanged.
        /// </summary>
        public BoltEntity Spawn(PlayerType playerType)
        {
            // This is the Unity object null check, so a destroyed tank also counts as absent and
            // will be respawned.
            if (!tank)
            {
                ProtocolTokens.TankSettings settingsToken = new ProtocolTokens.TankSettings();

                Players availableSlot = TankPropertiesList.GetAvailablePlayerSlot();
                settingsToken.playerID = (int) availableSlot;
                // The spawn order is the list's current count, so spawning with two entries
                // already present gives order 2.
                settingsToken.spawningOrder = TankPropertiesList.Count;

                // A connecting client's token supplies the nickname and colour; the colour is
                // passed through CheckAvailableOrFindNext, so a taken colour gives way to another
                // one.
                if (connection != null && connection.ConnectToken != null)
                {
                    ProtocolTokens.ConnectionInfo connectionInfo = (ProtocolTokens.ConnectionInfo) connection.ConnectToken;
                    settingsToken.nickname = connectionInfo.nickname;
                    settingsToken.colorKey = ColorMenu.Instance.CheckAvailableOrFindNext(connectionInfo.colorKey);

                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                    {
                        Debug.Log("TankSettings colorIndex: " + connectionInfo.colorKey);
                    }
                }
                else
                {
                    // With no connect token, single player names the tank after its slot, AI gets
                    // an NPC name, and a local human uses the stored nickname.
                    if (BoltNetwork.IsSinglePlayer)
                    {
                        settingsToken.nickname = availableSlot.ToString();
                    }
                    else if (playerType == PlayerType.AI)
                    {
                        settingsToken.nickname = UserInfoManager.GetNPCName();
                    }
                    else
                    {
                        settingsToken.nickname = UserInfoManager.GetNickname();
                    }

                    // Only slot 0 reads the saved colour preference; every other slot takes its
                    // slot default.
                    if (availableSlot == 0)
                    {
                        settingsToken.colorKey = PlayerPrefs_TankSettings.GetStoredTankColor();
                        // No stored key, or one that names no palette, gets the default colour.
                        if (!ColorMenu.Instance.GetPaletteFromKey(settingsToken.colorKey, out _))
                        {
                            settingsToken.colorKey = ColorMenu.Instance.GetDefaultColorKey(availableSlot);
                        }

                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                        {
                            Debug.Log("Get Stored Tank Color: " + settingsToken.colorKey);
                        }
                    }
                    else
                    {
                        settingsToken.colorKey = ColorMenu.Instance.GetDefaultColorKey(availableSlot);
                    }
                }

                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                {
                    Debug.Log("<color=blue>" + "Spawning PlayerTank</color>");
                }

                //spawn

                if (playerType == PlayerType.LOCAL)
                {
                    tank = BoltNetwork.Instantiate(BoltPrefabs.Player_Tank, settingsToken);
                }
                else if (playerType == PlayerType.AI)
                {
                    tank = BoltNetwork.Instantiate(BoltPrefabs.NPC_Tank, settingsToken);
                }

                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                {
                    Debug.Log("<color=blue>" + "Finished spawning PlayerTank</color>");
                }

                tankBehaviour = tank.GetComponent<TankBehaviour>();

                // The token passes the player type, as an int, to whoever gains control.
                ProtocolTokens.TankControlGainedToken token = new ProtocolTokens.TankControlGainedToken();
                token.playerType = (int) playerType;

                // The else branch runs only with a non-null connection, because IsServer is true
                // whenever connection is null.
                if (BoltNetwork.IsSinglePlayer || IsServer || playerType == PlayerType.AI)
                {
                    tank.TakeControl(token);

                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                    {
                        Debug.Log("Server take control of new " + playerType + " entity");
                    }
                }
                else
                {
                    tank.AssignControl(connection, token);

                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                    {
                        Debug.Log("New connection take control of new entity");
                    }
                }
            }
            // The caller gets the same tank on every call once it exists.
            return tank;
        }
    }
}
