using Bolt;
using System;
using UnityEngine;

/// <summary>
/// Class that holds reference to a spawned object (BoltEntity) and its belonging network connection (BoltConnection).
/// <para/> Use this class to spawn dynamic network objects and safe a reference to them without needing to instantiate them at start of the game (which is not efficient)
/// </summary>
[Serializable]
public class Network_NetworkObject {
    //==== Members ====//

    public BoltEntity networkObject;
    /// <summary>
    /// A null connection means the object belongs to the host itself; otherwise it belongs to that
    /// client.
    /// </summary>
    public BoltConnection connection;

    //==== Properties ====//

    /// <summary>
    /// Indicates whether or not current network object belongs to server or client.
    /// </summary>
    public bool IsServer { get { return connection == null; } }

    /// <summary>
    /// Indicates whether or not current network object belongs to server or client.
    /// </summary>
    public bool IsClient { get { return connection != null; } }

    //==== Methods ====//

    public void Spawn(PrefabId prefabID) {
        SpawnCharacter(prefabID, Vector3.zero, Quaternion.identity);
    }

    public void Spawn(PrefabId prefabID, Vector3 position) {
        SpawnCharacter(prefabID, position, Quaternion.identity);
    }

    public void Spawn(PrefabId prefabID, Vector3 position, IProtocolToken attachToken) {
        SpawnCharacter(prefabID, position, Quaternion.identity, attachToken);
    }

    public void Spawn(PrefabId prefabID, Vector3 position, Quaternion rotation, IProtocolToken attachToken) {
        SpawnCharacter(prefabID, position, rotation, attachToken);
    }

    /// <summary>
    /// Remove potential old instance of networkObject, instantiate new one, and change control to connection.
    /// </summary>
    private void SpawnCharacter(PrefabId prefabID, Vector3 position, Quaternion rotation, IProtocolToken attachToken = null) {
        // Only spawn if object has not already been spawned
        if (!networkObject) {
            if (attachToken == null) {
                networkObject = BoltNetwork.Instantiate(prefabID, position, rotation);
            } else {
                networkObject = BoltNetwork.Instantiate(prefabID, attachToken, position, rotation);
            }

            // The host keeps control itself, and otherwise control goes to the owning connection.
            if (IsServer) {
                networkObject.TakeControl();
            } else {
                networkObject.AssignControl(connection);
            }
        }
    }
}
