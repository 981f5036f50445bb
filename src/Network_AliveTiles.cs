/*
 * Relays tile spawns from a Dungeon_AliveTiles component over Bolt. On a multiplayer host each
 * onSpawnTile index is sent to all clients as a reliable, ordered event, and receiving that event
 * makes the local component spawn the tile with that index.
 */
using UnityEngine;
using Bolt;

using System;

public class Network_AliveTiles : GlobalEventListener
{
    [SerializeField]
    private Dungeon_AliveTiles aliveTiles;

    // Start is called before the first frame update
    void Start()
    {
        // Looks on the same object when no reference is assigned; without either, nothing is wired
        // or spawned.
        if (aliveTiles == null)
        {
            aliveTiles = GetComponent<Dungeon_AliveTiles>();
        }

        if (aliveTiles != null)
        {
            aliveTiles.onSpawnTile += TriggerSpawnEvent;
        }
    }

    private void OnDestroy()
    {
        if (aliveTiles != null)
        {
            aliveTiles.onSpawnTile -= TriggerSpawnEvent;
        }
    }

    public override void OnEvent(AliveTileSpawnEvent evnt)
    {
        if (aliveTiles != null)
        {
            aliveTiles.SpawnTileFromEvent(evnt.Index);
        }
    }

    private void TriggerSpawnEvent(int index)
    {
        // Only a multiplayer host broadcasts.
        if (BoltNetwork.IsSinglePlayer || BoltNetwork.IsClient) return;

        var evnt = AliveTileSpawnEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
        evnt.Index = index;
        evnt.Send();

    }
}
