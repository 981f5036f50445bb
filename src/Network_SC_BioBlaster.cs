/*
 * Keeps SC_BioRifle shots in step across peers with Bolt global events. When the local shot
 * changes its scale stage or is destroyed, it sends an event to all clients carrying its position
 * as ID. Update events are unreliable, while destroy events are reliable and ordered.
 */
using UnityEngine;

[RequireComponent(typeof(SC_BioRifle))]
public class Network_SC_BioBlaster : Bolt.GlobalEventListener
{
    SC_BioRifle bioBlaster;

    public override void OnEvent(BioShotUpdateEvent evnt)
    {
        // The shot is matched by its position: the sender's shot lies within this one. Events for
        // any other shot are ignored.
        if (Vector3.Distance(evnt.ID, transform.position) > GetComponent<SphereCollider>().radius)
            return;

        // Correction runs only on a stage mismatch, so repeated or duplicate updates for the same
        // stage change nothing.
        if (evnt.ScaleMultiplier != bioBlaster.CurrentStage)
            bioBlaster.ScaleCorrection(evnt.ScaleMultiplier);
    }

    public override void OnEvent(BioShotDestroyedEvent evnt)
    {
        // Example: with radius 0.5, a destroy event from (1, 0, 0) matches a shot at (1.3, 0, 0),
        // at distance 0.3, but not one at (1.6, 0, 0).
        if (Vector3.Distance(evnt.ID, transform.position) > GetComponent<SphereCollider>().radius)
            return;

        bioBlaster.ExternalDestroyShot();
    }

    void Start()
    {
        bioBlaster = GetComponent<SC_BioRifle>();
        bioBlaster.OnScaleUpdate += TriggerUpdateEvent;
        bioBlaster.OnTriggerDestroyShot += TriggerDestroyEvent;
    }

    void OnDestroy()
    {
        bioBlaster.OnScaleUpdate -= TriggerUpdateEvent;
        bioBlaster.OnTriggerDestroyShot -= TriggerDestroyEvent;
    }

    void TriggerUpdateEvent()
    {
        BioShotUpdateEvent evnt = BioShotUpdateEvent.Create(Bolt.GlobalTargets.AllClients, Bolt.ReliabilityModes.Unreliable);
        evnt.ScaleMultiplier = bioBlaster.CurrentStage;
        evnt.ID = transform.position;
        evnt.Send();
    }

    void TriggerDestroyEvent()
    {
        BioShotDestroyedEvent evnt = BioShotDestroyedEvent.Create(Bolt.GlobalTargets.AllClients, Bolt.ReliabilityModes.ReliableOrdered);
        evnt.ID = transform.position;
        evnt.Send();
    }
}
