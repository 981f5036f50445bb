/*
 * Networks the ion cannon weapon on the same object. The server spawns one ion cannon shot entity
 * when the weapon activates, announces it to everyone, and forwards the weapon's anticipation
 * positions to clients. Clients apply those positions only to the weapon whose owner matches.
 * Start hooks both weapon callbacks. It also runs the spawn at once if the weapon is already
 * active, so a weapon active before Start still gets its shot.
 */
using Bolt;
using Tanknarok.Network;

using System.Collections.Generic;

using UnityEngine;

// UTILITY SCRIPT
[RequireComponent(typeof(WC_IonCannon))]
public class Network_WC_IonCannon : GlobalEventListener {
    private WC_IonCannon weapon;

    /// <summary>
    /// Returning true asks Bolt to keep this listener registered across a shutdown and the next
    /// startup.
    /// </summary>
    public override bool PersistBetweenStartupAndShutdown() {
        return true;
    }

    private void Start() {
        weapon = GetComponent<WC_IonCannon>();
        weapon.OnActivate += CreateIonCannon;
        weapon.OnActivateIonCannon += TriggerActivationEvent;

        if (weapon.Active)
            CreateIonCannon();
    }
    private void OnDestroy() {
        weapon.OnActivate -= CreateIonCannon;
        weapon.OnActivateIonCannon -= TriggerActivationEvent;
    }
    public void CreateIonCannon() {
        if (!BoltNetwork.IsServer)
            return;

        // Makes repeated activations on the server spawn nothing after the first success.
        if (weapon.Initialized)
            return;

        // Stays null if no registered player's tank belongs to the weapon's owner.
        BoltConnection connection = null;
        List<NetworkPlayerObject> networkPlayerObjectList = NetworkPlayerObjectRegistry.AllPlayersList;
        for (int i = 0; i < networkPlayerObjectList.Count; i++) {
            if (networkPlayerObjectList[i].tankBehaviour.Player == weapon.Owner) {
                connection = networkPlayerObjectList[i].connection;
                break;
            }
        }

        BoltEntity ionCannonEntity = null;
        if (!weapon.Initialized) {
            ProtocolTokens.IonCannonSettings ionCannonSettings = new ProtocolTokens.IonCannonSettings();
            ionCannonSettings.owner = (int)weapon.Owner;
            // Spawned at the fixed point (200, 0, 200). The owner goes into both the settings
            // token and the shot itself before the weapon takes its shot info.
            ionCannonEntity = Network_BoltPrefabFactory.CreateNetworkObject(
                BoltPrefabs.Shot_IonCannon, connection, new Vector3(200, 0, 200), ionCannonSettings).networkObject;

            BaseShot ionCannon = ionCannonEntity.GetComponent<BaseShot>();
            ionCannon.Owner = weapon.Owner;
            weapon.SetupShotInfoExternal(ionCannon);
        }
        weapon.Initialized = true;

        // Carries the entity's network id and the owner index, so peers can pair the shot with the
        // matching weapon.
        SpawnedIonCannonEvent newEvent = SpawnedIonCannonEvent.Create(GlobalTargets.Everyone);
        newEvent.Owner = ionCannonEntity.NetworkId;
        newEvent.Player = (int)weapon.Owner;
        newEvent.Send();
    }

    public override void OnEvent(IonCannonActivationEvent evnt) {
        // Events for other players' cannons are ignored here.
        if (evnt.Owner != (int)weapon.Owner)
            return;

        weapon.SetAnticipationPosition(evnt.Position);
    }
    private void TriggerActivationEvent(Vector3 position) {
        // Clients and single-player games return here, leaving the send to the server.
        if (BoltNetwork.IsRunning && (BoltNetwork.IsClient || BoltNetwork.IsSinglePlayer))
            return;

        // Targets only clients, so the server does not receive its own position back.
        IonCannonActivationEvent newEvent = IonCannonActivationEvent.Create(GlobalTargets.OnlyClients);
        newEvent.Position = position;
        newEvent.Owner = (int)weapon.Owner;
        newEvent.Send();
    }
}
