/*
 * Pairs a Bolt entity with the connection that should control it; a null connection means the
 * local server owns it. Spawn hands control over: the server takes it itself, otherwise control is
 * assigned to the client's connection.
 */
using Bolt;
using UnityEngine;

public class LevelManagerObject
{
    public BoltEntity character;
    public BoltConnection connection;

    public bool isServer
    {
        // Role is derived only from the connection field, so setting it decides who Spawn gives
        // control to.
        get { return connection == null; }
    }

    public bool isClient
    {
        get { return connection != null; }
    }

    public void Spawn()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
        {
            Debug.Log("<color=blue>Spawning LevelManagerObject</color>");
        }
        // player controlled instance
        if (character)
        {
            if (isServer)
            {
                character.TakeControl();
            }
            else
            {
                character.AssignControl(connection);
            }
        }
    }
}
