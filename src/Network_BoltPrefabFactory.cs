/*
 * Wraps a Bolt prefab and a connection in a new Network_NetworkObject. Both public overloads go
 * through CreateObject, and the first one uses the identity rotation. The wrapper is always
 * returned with its connection set, but Spawn runs only on the server. On a client the returned
 * object holds the connection and nothing is spawned.
 */
using UnityEngine;

public class Network_BoltPrefabFactory : Bolt.GlobalEventListener
{
    public static Network_NetworkObject CreateNetworkObject(Bolt.PrefabId boltPrefab, BoltConnection connection, Vector3 position, Bolt.IProtocolToken attachToken = null)
    {
        return CreateObject(boltPrefab, connection, position, Quaternion.identity, attachToken);
    }

    public static Network_NetworkObject CreateNetworkObject(Bolt.PrefabId boltPrefab, BoltConnection connection, Vector3 position, Quaternion rotation, Bolt.IProtocolToken attachToken = null)
    {
        return CreateObject(boltPrefab, connection, position, rotation, attachToken);
    }

    private static Network_NetworkObject CreateObject(Bolt.PrefabId boltPrefab, BoltConnection connection, Vector3 position, Quaternion rotation, Bolt.IProtocolToken attachToken = null)
    {
        Network_NetworkObject networkObject = new Network_NetworkObject();

        networkObject.connection = connection;
        if (BoltNetwork.IsServer)
        {
            networkObject.Spawn(boltPrefab, position, rotation, attachToken);
        }

        return networkObject;
    }
}
