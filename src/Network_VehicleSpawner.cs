using UnityEngine;

[RequireComponent(typeof(VehicleSpawner))]
public class Network_VehicleSpawner : Bolt.GlobalEventListener {
    public override void OnEvent(VehicleSpawnEvent evnt) {
        // Each spawner hears every spawn event, and only the one whose LevelEntity id matches
        // spawns a vehicle.
        if (evnt.ID != id) {
            return;
        }

        spawner.SpawnVehicle();
    }

    private void Start() {
        spawner = GetComponent<VehicleSpawner>();
        id = GetComponent<LevelEntity>().id;
        // Only a host in a running multiplayer session subscribes, so clients that spawn from the
        // event never send it again.
        if (InitBolt.Running && !BoltNetwork.IsSinglePlayer && !BoltNetwork.IsClient) {
            spawner.OnVehicleSpawned += TriggerSpawnEvent;
        }
    }

    private void OnDestroy() {
        if (InitBolt.Running && !BoltNetwork.IsSinglePlayer && !BoltNetwork.IsClient) {
            spawner.OnVehicleSpawned -= TriggerSpawnEvent;
        }
    }

    private void TriggerSpawnEvent() {
        // Sent reliably and in order to all clients, so none misses or reorders a spawn.
        VehicleSpawnEvent evnt = VehicleSpawnEvent.Create(Bolt.GlobalTargets.AllClients, Bolt.ReliabilityModes.ReliableOrdered);
        evnt.ID = id;
        evnt.Send();
    }

    private VehicleSpawner spawner;
    private int id;
}
