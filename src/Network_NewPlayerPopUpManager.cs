/*
 * Shows join and leave pop-ups one at a time from two nickname queues. The server calls
 * ConnectNewPlayer or DisconnectNewPlayer, which queue the nickname locally and send an event to
 * every other connection. Clients receive those events and queue the nickname through the same Add
 * and Remove paths. The creatingPopups flag chains the display: with no pop-up showing, one is
 * created at once; otherwise the next one is created when the current pop-up raises OnDestroyUI.
 * Pending joins are shown before pending leaves.
 */
using Bolt;
using System.Collections.Generic;
using UnityEngine;

public class Network_NewPlayerPopUpManager : GlobalEventListener {

    [SerializeField]
    private NewPlayerPopUpUI popUpUIPrefab;

    /// <summary>
    /// First-in, first-out queues: index 0 is always the next nickname shown.
    /// </summary>
    private List<string> newConnections = new List<string>();
    private List<string> newDisconnections = new List<string>();

    private bool creatingPopups = false;

    public override bool PersistBetweenStartupAndShutdown() { return true; }

    public void ConnectNewPlayer(BoltConnection connection) {
        // Used when the connection carried no connect token.
        string nickname = "New Player";
        if (connection.ConnectToken != null) {
            nickname = ((ProtocolTokens.ConnectionInfo)connection.ConnectToken).nickname;
        }
        AddConnection(nickname);

        // Notify all other clients of the new connection
        foreach (BoltConnection newConnection in Network_ConnectionManager.Connections) {
            // The joining connection itself is skipped, because the announcement is about that
            // player.
            if (newConnection != connection) {
                PlayerConnectEvent evnt = PlayerConnectEvent.Create(newConnection);
                evnt.Nickname = nickname;
                evnt.Send();
            }
        }
    }

    public void DisconnectNewPlayer(BoltConnection connection) {
        string nickname = "New Player";
        if (connection.ConnectToken != null) {
            nickname = ((ProtocolTokens.ConnectionInfo)connection.ConnectToken).nickname;
        }
        RemoveConnection(nickname);

        // Notify all other clients of the disconnect
        foreach (BoltConnection newConnection in Network_ConnectionManager.Connections) {
            if (newConnection != connection) {
                PlayerDisconnectEvent evnt = PlayerDisconnectEvent.Create(newConnection);
                evnt.Nickname = nickname;
                evnt.Send();
            }
        }
    }

    private void AddConnection(string nickname) {
        newConnections.Add(nickname);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_OTHER)) {
            Debug.Log("<color=cyan>ConnectNewPlayer() - Nickname: " + nickname + "</color>");
            Debug.Log("<color=green>ConnectNewPlayer() - Creating Popups: " + creatingPopups + "</color>");
        }
        if (!creatingPopups) {
            CreatePopUpUI();
        }
    }

    private void RemoveConnection(string nickname) {
        // A player who leaves before their join pop-up appears loses that pending join. With
        // duplicate nicknames, only the first match is removed.
        if (newConnections.Contains(nickname)) {
            newConnections.Remove(nickname);
        }
        newDisconnections.Add(nickname);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_OTHER)) {
            Debug.Log("<color=red>DisconnectNewPlayer() - Creating Popups: " + creatingPopups + "</color>");
        }
        if (!creatingPopups) {
            CreatePopUpUI();
        }
    }

    public override void OnEvent(PlayerConnectEvent evnt) {
        AddConnection(evnt.Nickname);
    }

    public override void OnEvent(PlayerDisconnectEvent evnt) {
        RemoveConnection(evnt.Nickname);
    }

    /// <summary>
    /// Re-entered from each pop-up's OnDestroyUI. When both queues are empty, the flag is cleared
    /// so the next Add or Remove starts a new chain.
    /// </summary>
    private void CreatePopUpUI() {
        if (newConnections.Count > 0) {
            CreateNewPopUp(ref newConnections, NewPlayerPopUpUI.ConnectionType.CONNECT);
        } else if (newDisconnections.Count > 0) {
            CreateNewPopUp(ref newDisconnections, NewPlayerPopUpUI.ConnectionType.DISCONNECT);
        } else {
            creatingPopups = false;
        }
    }

    private void CreateNewPopUp(ref List<string> connections, NewPlayerPopUpUI.ConnectionType connectionType) {
        NewPlayerPopUpUI popUp = Instantiate(popUpUIPrefab, transform);
        popUp.Initialize(connections[0], connectionType);
        popUp.OnDestroyUI += CreatePopUpUI;

        // Dequeued only after Initialize has read element 0.
        connections.RemoveAt(0);
        // While this is true, AddConnection and RemoveConnection only queue, leaving the next
        // pop-up to the destroy callback.
        creatingPopups = true;
    }
}
