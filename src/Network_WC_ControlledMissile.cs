/*
 * On the server, spawns a single networked controlled-missile shot the first time the weapon on
 * this object fires, then sends an event to every peer. Start hooks CreateMissile to the weapon's
 * OnShoot and OnDestroy unhooks it. Clients return at once. The weapon's Initialized flag keeps
 * later shots from spawning a second missile. The missile is placed using the owner's tank, found
 * through the network player registry.
 */
using Bolt;

using System.Collections.Generic;

using Tanknarok.Network;

using UnityEngine;

// UTILITY SCRIPT
[RequireComponent(typeof(WC_ControlledMissile))]
public class Network_WC_ControlledMissile : GlobalEventListener {
    private WC_ControlledMissile weapon;

    private void Start() {
        weapon = GetComponent<WC_ControlledMissile>();
        weapon.OnShoot += CreateMissile;
    }
    private void OnDestroy() {
        weapon.OnShoot -= CreateMissile;
    }
    public void CreateMissile() {
        if (!BoltNetwork.IsServer)
            return;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            Debug.Log("<color=red>Weapon Initialized: </color>" + weapon.Initialized.ToString());
        if (weapon.Initialized)
            return;

        // Both stay null if no registered player's tank belongs to the weapon's owner.
        BoltConnection connection = null;
        List<NetworkPlayerObject> networkPlayerObjectList = NetworkPlayerObjectRegistry.AllPlayersList;
        NetworkPlayerObject currentNetworkPlayerObject = null;
        for (int i = 0; i < networkPlayerObjectList.Count; i++) {
            if (networkPlayerObjectList[i].tankBehaviour.Player == weapon.Owner) {
                connection = networkPlayerObjectList[i].connection;
                currentNetworkPlayerObject = networkPlayerObjectList[i];
                break;
            }
        }

        // The owner travels as its int index in the spawn token, the same cast used for the
        // event's Player field below.
        ProtocolTokens.ControlledMissileSettings missileSettings =
            new ProtocolTokens.ControlledMissileSettings() { owner = (int)weapon.Owner };

        BoltEntity controlledMissileEntity = null;
        if (!weapon.Initialized) {
            // Spawns 2 units above the owner's tank, facing the way its turret points.
            Vector3 position = currentNetworkPlayerObject.tankBehaviour.transform.position + Vector3.up * 2f;
            Quaternion rotation = currentNetworkPlayerObject.tankBehaviour.TankTurret.rotation;
            controlledMissileEntity =
                Network_BoltPrefabFactory.CreateNetworkObject(BoltPrefabs.Shot_ControlledMissile, connection, position, rotation, missileSettings).networkObject;

            weapon.SetupShotInfoExternal(controlledMissileEntity.GetComponent<BaseShot>());
        }
        // Set once the spawn is done, so a later OnShoot on the server stops at the early
        // Initialized check.
        weapon.Initialized = true;

        // Every peer, the server too, links the weapon to the shot and launches it on this event;
        // the server set the shot's info through SetupShotInfoExternal above.
        SpawnedControlledMissileEvent newEvent = SpawnedControlledMissileEvent.Create(GlobalTargets.Everyone);
        newEvent.Owner = controlledMissileEntity.NetworkId;
        newEvent.Player = (int)weapon.Owner;
        newEvent.Send();
    }
}
