/*
 * On the server, spawns a Shot_BHG network object for the connection of the player who owns the
 * sibling WC_BHG. It then broadcasts a reliable, ordered BHGSpawnedEvent with the new entity's
 * network ID and the owner's player number. CreateBHG relies on the weapon cached in Start.
 */
using Bolt;
using UnityEngine;

[RequireComponent(typeof(WC_BHG))]
public class Network_WC_BHG : MonoBehaviour
{
    private WC_BHG weapon;

    void Start()
    {
        weapon = GetComponent<WC_BHG>();
    }

    private void OnDestroy()
    {
    }

    public void CreateBHG()
    {
        if (BoltNetwork.IsServer)
        {
            // Stays null if no registered player matches the owner, and is then passed to the
            // factory as null.
            BoltConnection conn = null;
            var list = Tanknarok.Network.NetworkPlayerObjectRegistry.AllPlayersList;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].tankBehaviour.Player == weapon.Owner)
                {
                    conn = list[i].connection;
                    break;
                }
            }

            BoltEntity se = null;

            se = Network_BoltPrefabFactory.CreateNetworkObject(BoltPrefabs.Shot_BHG, conn, new Vector3(200f, 0f, 200f), null).networkObject;

            var evnt = BHGSpawnedEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);
            evnt.NetworkID = se.NetworkId;
            evnt.Player = (int) weapon.Owner;
            evnt.Send();
        }
    }
}
