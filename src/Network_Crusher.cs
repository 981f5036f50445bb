/*
 * Syncs a Crusher's anticipation over Bolt, identifying the crusher by the world position it has
 * in Start. When the local crusher raises OnAnticipate, an event carrying that position goes to
 * all clients, and a received event whose position matches calls ActivateFromEvent.
 */
using UnityEngine;
using Bolt;

[RequireComponent(typeof(Crusher))]
public class Network_Crusher : GlobalEventListener
{
    Vector3 id = Vector3.zero;
    Crusher crusher;

    public override void OnEvent(CrusherAnticipateEvent evnt)
    {
        if (evnt.ID != id)
            return;

        crusher.ActivateFromEvent();
    }

    private void Start()
    {
        id = transform.position;
        crusher = GetComponent<Crusher>();


        crusher.OnAnticipate += TriggerAnticipateEvent;
    }

    private void OnDestroy()
    {
        crusher.OnAnticipate -= TriggerAnticipateEvent;
    }

    void TriggerAnticipateEvent()
    {
        var evnt = CrusherAnticipateEvent.Create(Bolt.GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
        evnt.ID = id;
        evnt.Send();
    }
}
