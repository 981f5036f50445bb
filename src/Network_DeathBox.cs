/*
 * Syncs a DeathBox launch over Bolt, keyed by the id of the LevelEntity on the same object. When
 * the local box raises OnLaunch, an event carrying that id goes to all clients, and a received
 * event with a matching id calls OnLaunchEvent.
 */
using UnityEngine;
using Bolt;

[RequireComponent(typeof(DeathBox))]
public class Network_DeathBox : GlobalEventListener
{
    DeathBox deathBox;
    int id;

    private void Start()
    {
        deathBox = GetComponent<DeathBox>();
        deathBox.OnLaunch += TriggerLaunchEvent;
        id = GetComponent<LevelEntity>().id;
    }

    private void OnDestroy()
    {
        deathBox.OnLaunch -= TriggerLaunchEvent;
    }

    public override void OnEvent(DeathboxLaunchEvent evnt)
    {
        if (id != evnt.ID)
            return;

        deathBox.OnLaunchEvent();
    }

    void TriggerLaunchEvent()
    {
        var evnt = DeathboxLaunchEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
        evnt.ID = id;
        evnt.Send();
    }
}
