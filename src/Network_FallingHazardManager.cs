/*
 * Mirrors falling-hazard spawns to clients. Start hooks the required FallingHazardManager's spawn
 * callback, which sends the spawn point reliably to all clients. A received event asks the local
 * manager to spawn at that point, and OnDestroy detaches the callback.
 */
using Bolt;
using UnityEngine;

[RequireComponent(typeof(FallingHazardManager))]
public class Network_FallingHazardManager : GlobalEventListener
{
    FallingHazardManager manager;

    #region Bolt

    public override void OnEvent(FallingHazardSpawnEvent evnt)
    {
        manager.SpawnHazardFromEvent(evnt.SpawnPoint);
    }

    #endregion

    #region Unity

    private void Start()
    {
        manager = GetComponent<FallingHazardManager>();
        manager.OnSpawnHazard += TriggerSpawnEvent;
    }

    void OnDestroy()
    {
        manager.OnSpawnHazard -= TriggerSpawnEvent;
    }

    #endregion

    private void TriggerSpawnEvent(Vector3 spawnPoint)
    {
        FallingHazardSpawnEvent evnt = FallingHazardSpawnEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);

        evnt.SpawnPoint = spawnPoint;
        evnt.Send();
    }
}
