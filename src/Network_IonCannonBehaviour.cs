/*
 * Links a spawned ion cannon entity to its owner. On the server it deactivates the cannon whenever
 * the level manager reports a scene load. On each peer, the SpawnedIonCannonEvent aimed at this
 * entity sets the owner and hands the cannon to that player's ion cannon weapon.
 */
using UnityEngine;

[RequireComponent(typeof(SC_IonCannonBehaviour))]
public class Network_IonCannonBehaviour : Bolt.GlobalEventListener
{
    private SC_IonCannonBehaviour ionCannon;
    private LevelManager levelManager;

    [SerializeField]
    private TankPropertiesList tanks;

    private void Start()
    {
        GetIonCannon();

        if (BoltNetwork.IsServer)
        {
            levelManager = FindObjectOfType<LevelManager>();
            levelManager.OnSceneLoaded += DespawnIonCannon;
        }
    }

    private void OnDestroy()
    {
        if (BoltNetwork.IsServer)
            levelManager.OnSceneLoaded -= DespawnIonCannon;
    }

    private void DespawnIonCannon(Theme theme)
    {
        // Kill laser if attached
        if (ionCannon != null)
            ionCannon.Deactivate();
    }

    public override void OnEvent(SpawnedIonCannonEvent evnt)
    {
        var entity = GetComponent<BoltEntity>();

        // The event carries the target entity's NetworkId, so cannons with other ids ignore it.
        if (entity.NetworkId == evnt.Owner)
        {
            Players player = (Players)evnt.Player;

            GetIonCannon().Owner = player;

            if (entity.IsControllerOrOwner)
                ionCannon.UnderMyControl = true;

            foreach (TankPropertiesContent kp in tanks.Variable)
            {
                // Only the tank of the event's player gets this cannon; when its weapon lookup
                // returns null, an error is logged instead.
                if (ionCannon.Owner == player && ionCannon.Owner == kp.Player)
                {
                    var ionCannonWeapon = (WC_IonCannon)kp.Tank.GetComponent<TankWeapons>().GetWeapon("Ion Cannon");

                    if (ionCannonWeapon != null)
                        ionCannonWeapon.IonCannon = GetIonCannon();
                    else
                        Debug.LogError("TankBehaviour is null. Could not assign Ion Cannon");
                }
            }
        }
    }

    private SC_IonCannonBehaviour GetIonCannon()
    {
        // Caches the component on first use, so it works whether or not Start has run yet.
        if (ionCannon == null) ionCannon = GetComponent<SC_IonCannonBehaviour>();
        return ionCannon;
    }
}
