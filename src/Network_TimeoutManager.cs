/*
 * Detects silent connections by watching incoming bandwidth. The server keeps one TimeoutData per
 * connected client, and a client keeps one for its server connection. A tracker's timer is
 * restarted and advanced while BitsPerSecondIn is zero, and cancelled as soon as data comes in;
 * when it fires, OnTimeOut reaches ConnectionTimedOut. On the server that kicks the player, and on
 * a client it quits to the lobby; each case raises its own static event. Connected creates the
 * trackers, and Disconnected removes them and unhooks the handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Utils;

public class Network_TimeoutManager : Bolt.GlobalEventListener
{
    [SerializeField] private GameManager gameManager;
    
    /// <summary>
    /// Tracks one connection: its nickname, which the kick needs, and a Timer whose expiry is
    /// forwarded through OnTimeOut.
    /// </summary>
    private class TimeoutData
    {
        public BoltConnection connection;
        public string nickname;
        public Timer timeoutTimer;
        
        public Action<TimeoutData> OnTimeOut;
        
        public TimeoutData(BoltConnection connection, float time)
        {
            this.connection = connection;
            //get nickname
            this.nickname = ((ProtocolTokens.ConnectionInfo) connection.ConnectToken).nickname;
            //start timer
            timeoutTimer = new Timer(time, false);
            timeoutTimer.OnTimerReached += TimedOut;
        }
        
        private void TimedOut()
        {
            OnTimeOut?.Invoke(this);
        }
        
        public void Update()
        {
            //On server -> Waiting for client response. Return when received some data.
            if (connection.BitsPerSecondIn != 0)
            {
                if (timeoutTimer.Active)
                    timeoutTimer.Cancel();
            }
            else if (!timeoutTimer.Active)
            {
                timeoutTimer.ResetTimer();
                timeoutTimer.Update();
            }
            else
                timeoutTimer.Update();
        }
    }

    private List<TimeoutData> connectionData = new List<TimeoutData>();
    
    /// <summary>
    /// Passed to each server-side tracker: how long the server waits on a silent client.
    /// </summary>
    [Header("Timeout Duration")]
    [SerializeField] private float serverToClientTimeoutDuration = 5.0f;
    /// <summary>
    /// Passed to the client's tracker for its server connection: how long a client waits on a
    /// silent server.
    /// </summary>
    [SerializeField] private float clientToServerTimeoutDuration = 8.0f;

    /// <summary>
    /// The only tracker a client uses; it is null until Connected and again after Disconnected.
    /// </summary>
    private TimeoutData serverConnectionData;
    
    public static Action OnConnectionToPlayerTimedOut;
    public static Action OnConnectionToServerTimedOut;

    /************************************************************************
     MonoBehavior Methods
    ************************************************************************/
    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    private void Update()
    {
        if (!InitBolt.Running)
            return;
        
        if (BoltNetwork.IsServer)
        {
            // Iterates in reverse so the loop stays valid if an entry is removed from the list
            // during the pass.
            for (int i = connectionData.Count - 1; i >= 0; i--)
                connectionData[i].Update();
        }
        else if (BoltNetwork.IsClient)
        {
            serverConnectionData?.Update();
        }
    }
    
    private void ConnectionTimedOut(TimeoutData connectionData)
    {
        if (BoltNetwork.IsServer)
        {
            // The player is kicked by nickname with the connection-timeout reason.
            Network_ConnectionManager.KickPlayer(connectionData.nickname, DisconnectReason.PLAYER_CONNECTION_TIMEOUT, false);
            OnConnectionToPlayerTimedOut?.Invoke();
        }
        else if (BoltNetwork.IsClient)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.CONNECTIONMANAGER))
                Debug.Log("Timed out from server");
            gameManager.QuitToLobby(false);
            OnConnectionToServerTimedOut?.Invoke();
        }
    }

    public override void Connected(BoltConnection connection)
    {
        if (BoltNetwork.IsServer)
        {
            TimeoutData data = new TimeoutData(connection, serverToClientTimeoutDuration);
            data.OnTimeOut += ConnectionTimedOut;
            connectionData.Add(data);
        }
        else if (BoltNetwork.IsClient)
        {
            serverConnectionData = new TimeoutData(BoltNetwork.Server, clientToServerTimeoutDuration);
            serverConnectionData.OnTimeOut += ConnectionTimedOut;
        }
    }
    
    public override void Disconnected(BoltConnection connection)
    {
        if (BoltNetwork.IsServer)
        {
            // Removes every tracker for this connection and unhooks each one first, so it can't
            // raise a timeout later.
            for (int i = connectionData.Count - 1; i >= 0; i--)
            {
                if (connectionData[i].connection == connection)
                {
                    connectionData[i].OnTimeOut -= ConnectionTimedOut;
                    connectionData.RemoveAt(i);
                }
            }
        }
        else if (BoltNetwork.IsClient)
        {
            if (serverConnectionData == null)
                return;
            
            serverConnectionData.OnTimeOut -= ConnectionTimedOut;
            serverConnectionData = null;
        }
    }
}
