/*
 * Relays the hyper beam's activation rotation from the server. On a running server, the weapon's
 * activation callback sends a HyperBeamActivationEvent. Each receiving instance applies the
 * rotation only when the event's player matches its own weapon's owner.
 */
using Bolt;


using UnityEngine;

// UTILITY SCRIPT
[RequireComponent(typeof(WC_HyperBeam))]
public class Network_WC_HyperBeam : GlobalEventListener {
    private WC_HyperBeam hyperBeamWeapon;
    public override void OnEvent(HyperBeamActivationEvent evnt) {
        if ((int)hyperBeamWeapon.Owner != evnt.Player)
            return;

        hyperBeamWeapon.SetHyperBeamRotation(evnt.Rotation);
    }

    private void Start() {
        hyperBeamWeapon = GetComponent<WC_HyperBeam>();
        // Subscribing and removing use the same server check, so clients never send this event.
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
            hyperBeamWeapon.OnHyperBeamActivation += TriggerActivationEvent;
    }
    private void OnDestroy() {
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
            hyperBeamWeapon.OnHyperBeamActivation -= TriggerActivationEvent;
    }
    private void TriggerActivationEvent(int owner, Quaternion rotation) {
        HyperBeamActivationEvent newEvent = HyperBeamActivationEvent.Create(GlobalTargets.OnlyClientsAndHost);
        newEvent.Player = owner;
        newEvent.Rotation = rotation;
        newEvent.Send();
    }
}
