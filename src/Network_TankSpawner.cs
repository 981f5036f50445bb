/*
 * Spawns player tanks over Bolt and tells peers about them with TankSpawnedEvent. The host spawns
 * its own tank through SpawnServerTank. For a joining connection, SpawnNewAndInitializeTanks picks
 * a colour from the connect token and spawns that player's tank. It then sends the new client
 * events for the players' tanks and sends every other client an event for the new tank. On a
 * client, OnEvent finds the tank entity and initializes it, re-queuing the event for the next
 * frame when the entity hasn't arrived, and then acknowledges to the server. RemoveTank clears a
 * leaving player's tank and broadcasts TankDespawnedEvent.
 */
using System.Collections;
using System.Collections.Generic;
using Bolt;
using Tanknarok.Network;
using UnityEngine;

[RequireComponent(typeof(TankSpawner))]
public class Network_TankSpawner : Bolt.GlobalEventListener
{
    private TankSpawner tankSpawner;
    /// <summary>
    /// Holds events whose tank entity wasn't found yet; Update hands them back to OnEvent on the
    /// next frame.
    /// </summary>
    private Queue<TankSpawnedEvent> tankSpawnEvents = new Queue<TankSpawnedEvent>();

    /************************************************************************
     MonoBehavior Methods
    ************************************************************************/
    private void Start()
    {
        tankSpawner = GetComponent<TankSpawner>();
    }
    
    /// <summary>
    /// Returning true keeps this listener registered across Bolt shutdown and startup.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }
    
    /******************************************************
     * 
     HOST GAME
     * 
    ******************************************************/
    
    public void SpawnServerTank()
    {
        // The host's own tank is spawned through the registry's server player and given the
        // "undefined" colour key.
        TankBehaviour tankBehaviour = NetworkPlayerObjectRegistry.ServerPlayer.Spawn(PlayerType.LOCAL).GetComponent<TankBehaviour>();
        
        tankSpawner.InitializeTank(tankBehaviour, 0, -1, "undefined");
    }
    
    
    /******************************************************
     * 
     JOIN GAME
     * 
    ******************************************************/
    public IEnumerator SpawnImmediate(BoltConnection connection)
    {
        // Waits one second and then spawns as a non-delayed join. This is a coroutine, so it only
        // runs when started with StartCoroutine.
        yield return new WaitForSeconds(1);
        SpawnNewAndInitializeTanks(connection);
    }
    
    /// <summary>
    /// Spawns nothing: it only sends the given connection one event for each other player's
    /// existing tank, skipping players without a tank.
    /// </summary>
    public void SpawnDelayed(BoltConnection connection)
    {
        foreach (NetworkPlayerObject playerObject in NetworkPlayerObjectRegistry.AllPlayers)
        {
            if (playerObject.connection != connection && playerObject.tank != null)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                    Debug.Log("<Color=Blue>Raise TankSpawnedEvent on SceneLoadRemoteDone</Color>");
                SendNewTankSpawnedEvent(connection, playerObject);
            }     
        }
    }
        
    public void SpawnNewAndInitializeTanks(BoltConnection connection, bool delayed = false)
    {
        // The undefined key is kept when there is no connect token or when the token itself asks
        // for the undefined colour.
        string colorKey = ColorMenu.undefinedColorKey;

        //get the color key from connection info 
        if (connection.ConnectToken != null)
        {
            // The cast assumes the token is a ConnectionInfo; any other token type throws
            // InvalidCastException.
            ProtocolTokens.ConnectionInfo connectionInfo = (ProtocolTokens.ConnectionInfo)connection.ConnectToken;
            string nickname = connectionInfo.nickname;
            // The requested colour is used if it is free; otherwise FindNextAvailable picks
            // another colour, starting from the requested one.
            if (connectionInfo.colorKey != ColorMenu.undefinedColorKey)
            {
                if (ColorMenu.Instance.ColorAvailable(connectionInfo.colorKey))
                {
                    colorKey = connectionInfo.colorKey;
                }
                else
                {
                    colorKey = ColorMenu.Instance.FindNextAvailable(connectionInfo.colorKey);
                }
            }
        }
        
        var networkPlayer = NetworkPlayerObjectRegistry.GetNetworkPlayer(connection);
        // An unregistered connection ends the call before anything is spawned, and the chosen
        // colour is dropped.
        if (networkPlayer == null) return;
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
            Debug.Log("<Color=Red> SceneLoadRemoteDone! </Color> - Number of players: " + NetworkPlayerObjectRegistry.AllPlayersList.Count);
        
        TankBehaviour tankBehaviour = networkPlayer.Spawn(PlayerType.LOCAL).GetComponent<TankBehaviour>();
        tankSpawner.InitializeTank(tankBehaviour, 99, -1, colorKey);
                
        // Looked up again after spawning; this is the player object other clients are told about,
        // so its tank must already be set.
        var networkSpawned = NetworkPlayerObjectRegistry.GetNetworkPlayer(connection);
                
        // Example with existing client A and new client B, not delayed: B gets an event for each
        // player with a tank, its own included, and A gets an event for B's tank. When delayed, B
        // gets only the event for its own tank, and other clients still learn of B.
        foreach (var playerObject in NetworkPlayerObjectRegistry.AllPlayers)
        {
            //We only wanna spawn the tanks for the new client if this is delayed call
            if (!delayed || (delayed && playerObject.connection == connection))
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                    Debug.Log("<Color=Blue>Raise TankSpawnedEvent on SceneLoadRemoteDone</Color>");
                SendNewTankSpawnedEvent(connection, playerObject);
            }
            if (playerObject.IsClient && playerObject.connection != connection)
            {
                SendNewTankSpawnedEvent(playerObject.connection, networkSpawned);
            }
        }
    }

    private void Update()
    {
        // Copying and then clearing makes events that OnEvent re-queues in this pass wait until
        // the next frame, rather than looping again in the same frame.
        if (tankSpawnEvents.Count > 0)
        {
            Queue<TankSpawnedEvent> tempEvents = new Queue<TankSpawnedEvent>(tankSpawnEvents);
            tankSpawnEvents.Clear();
            while (tempEvents.Count > 0)
            {
                var evnt = tempEvents.Dequeue();
                OnEvent(evnt);
            }
        }
    }

    public override void OnEvent(TankSpawnedEvent evnt)
    {
        // Only clients act on this event; the server, which sends it, ignores it.
        if (BoltNetwork.IsClient)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                Debug.Log("<Color=Red> New tank event </Color>");
            
            // The event can arrive before the entity it names has been replicated to this client,
            // so a missing entity is retried instead of dropped.
            var entity = BoltNetwork.FindEntity(evnt.EntityID);
            if (entity == null)
            {
                tankSpawnEvents.Enqueue(evnt);
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                    Debug.LogWarning("BoltEntity was not found - trying again next frame");
                return;
            }
            TankBehaviour tankBehaviour = entity.GetComponent<TankBehaviour>();
            // The health and colour come from the event, so a late joiner sees the sender's
            // current values.
            tankSpawner.InitializeTank(tankBehaviour, 0, evnt.Health, evnt.ColorKey);
        
            //send response
            ClientRecievedAndTankInitialized.Create(GlobalTargets.OnlyServer).Send();
        }
    }
    
    /// <summary>
    /// If the player object or its tank is null, an error is logged (when logging is on) and
    /// nothing is sent.
    /// </summary>
    private void SendNewTankSpawnedEvent(BoltConnection connection, NetworkPlayerObject playerObject)
    {
        if (playerObject == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                Debug.LogError("playerObject == null when sending TankSpawnedEvent");
            return;
        }
        
        if (playerObject.tank == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                Debug.LogError("playerObject.tank == null when sending TankSpawnedEvent");
            return;
        }
        
        //send message
        TankSpawnedEvent evnt = TankSpawnedEvent.Create(connection);
        TankBehaviour tankBehaviour = playerObject.tank.GetComponent<TankBehaviour>();
        evnt.TankEntity = playerObject.tank;
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
        {
            if (playerObject.tank == null)
                Debug.Log("<color=red>NewTankEvent - PlayerObject.tank is </color><color=yellow>NULL</color>");
            else
                Debug.Log("<color=yellow>NewTankEvent - PlayerObject.tank ID: " + playerObject.tank.NetworkId +
                          "</color>");
        }
        // Health and colour are read from the tank's current TankProperties at send time. The
        // receiver uses EntityID to find the entity.
        evnt.Health = tankBehaviour.TankProperties.Health;
        evnt.ColorKey = tankBehaviour.TankProperties.ColorKey;
        evnt.EntityID = playerObject.tank.NetworkId;
        evnt.Send();
    }

    /// <summary>
    /// The connection must be registered in NetworkPlayerObjectRegistry, because the result is
    /// dereferenced without a null check. A player with no tank behaviour is left as is and no
    /// event is sent.
    /// </summary>
    public void RemoveTank(BoltConnection connection)
    {
        NetworkPlayerObject playerToRemove = NetworkPlayerObjectRegistry.GetNetworkPlayer(connection);
        if (playerToRemove.tankBehaviour != null)
        {
            tankSpawner.RemoveTank(playerToRemove.tankBehaviour.TankProperties);
            SendTankDespawnedEvent(playerToRemove.tankBehaviour.Player);
        }
    }
    
    private void SendTankDespawnedEvent(Players playerID)
    {
        // Sent to all clients, carrying the player enum as an int.
        TankDespawnedEvent evnt = TankDespawnedEvent.Create(GlobalTargets.AllClients);
        evnt.PlayerID = (int)playerID;
        evnt.Send();
    }

    public override void OnEvent(TankDespawnedEvent evnt)
    {

    }
}
