using Bolt;
using UnityEngine;

/// <summary>
/// Component of object pool manager that handles server-client communication for some specific functions.
/// E.g. Explosion of object by triggering it and sending the request to the server.
/// </summary>
[RequireComponent(typeof(ObjectPoolManager))]
public class Network_ObjectPoolManager : GlobalEventListener
{
    private ObjectPoolManager objectPoolManager;

    /// <summary>
    /// Subscribes in Awake so pools created by the manager's own startup still get the explode
    /// hook.
    /// </summary>
    private void Awake() {
        objectPoolManager = GetComponent<ObjectPoolManager>();
        objectPoolManager.OnInitPool += OnInitPool;
        objectPoolManager.OnTerminatePool += OnTerminatePool;
    }

    public override bool PersistBetweenStartupAndShutdown() { return true; }

    private void OnInitPool(ObjectPool pool) {
        pool.OnPoolObjectExplode += PoolObjectExplode;
    }

    /// <summary>
    /// Only a running online client sends the request, reliable and ordered, to the server. The
    /// host and single player send nothing from here.
    /// </summary>
    public void PoolObjectExplode(string poolName, Vector3 position, Vector3 originPosition, Players owner) {
        if (BoltNetwork.IsRunning && !BoltNetwork.IsServer && !BoltNetwork.IsSinglePlayer) {
            if (BoltNetwork.IsClient) {
                AoERequestEvent evnt = AoERequestEvent.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
                evnt.Position = position;
                evnt.OriginPosition = originPosition;
                evnt.PoolName = poolName;
                evnt.PlayerID = (int)owner;
                // Stamped with the server frame so the host knows when the explosion happened on
                // the client.
                evnt.Frame = BoltNetwork.ServerFrame; // Use for idea of time
                evnt.Send();
            }
        }
    }

    private void OnTerminatePool(ObjectPool pool) {
        pool.OnPoolObjectExplode -= PoolObjectExplode;
    }
}
