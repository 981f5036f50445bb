/*
 * Relays meteor anticipation and spawning from the server to clients. Only the server hooks the
 * controller's callbacks. Anticipation sends the controller's Seed so clients call Anticipate with
 * the same value, and spawning sends a bare event. Both events are keyed by the transform position
 * captured in Start and ignored on a mismatch.
 */
using Bolt;
using UnityEngine;

[RequireComponent(typeof(MeteorController))]
public class Network_MeteorController : GlobalEventListener
{
    MeteorController controller;
    Vector3 id = Vector3.zero;

    public override void OnEvent(MeteorControllerAnticipateEvent evnt)
    {
        if (evnt.ID != id)
            return;

        controller.Anticipate(evnt.Seed);
    }

    public override void OnEvent(MeteorControllerSpawnEvent evnt)
    {
        if (evnt.ID != id)
            return;

        controller.SpawnMeteorsFromEvent();
    }

    private void Start()
    {
        if (controller == null)
        {
            controller = GetComponent<MeteorController>();
        }

        // Clients never send, and they act only on incoming events, so every peer anticipates with
        // the server's seed.
        if (BoltNetwork.IsServer)
        {
            controller.OnAnticipation += TriggerAnticipationEvent;
            controller.OnSpawnMeteors += TriggerSpawnEvent;
        }

        id = transform.position;
    }

    private void OnDestroy()
    {
        controller.OnAnticipation -= TriggerAnticipationEvent;
        controller.OnSpawnMeteors -= TriggerSpawnEvent;
    }

    void TriggerAnticipationEvent()
    {
        MeteorControllerAnticipateEvent evnt = MeteorControllerAnticipateEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        evnt.ID = id;
        evnt.Seed = controller.Seed;
        evnt.Send();
    }

    void TriggerSpawnEvent()
    {
        MeteorControllerSpawnEvent evnt = MeteorControllerSpawnEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        evnt.ID = id;
        evnt.Send();
    }
}
