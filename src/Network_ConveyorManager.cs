/*
 * Tracks whether each player's tank, by index 0 to 3, is on the conveyor and shares changes as
 * Bolt ConveyorUpdateEvents. The server updates its manager and broadcasts both entries and exits,
 * while a client broadcasts only exits. A received event passes its player and state to
 * UpdateManager.
 */
using UnityEngine;
using Bolt;


[RequireComponent(typeof(ConveyorManager))]
public class Network_ConveyorManager : GlobalEventListener
{
    /// <summary>
    /// Indexed by player number, so an index outside 0 to 3 throws IndexOutOfRangeException.
    /// </summary>
    private bool[] tanks = new bool[4];

    private ConveyorManager manager;

    public override void OnEvent(ConveyorUpdateEvent evnt)
    {
        UpdateManager(evnt.Player, evnt.Active);
    }

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < tanks.Length; i++)
        {
            tanks[i] = false;
        }

        manager = GetComponent<ConveyorManager>();
    }

    private void TankEnteredConveyor(int player)
    {
        tanks[player] = true;

        if (BoltNetwork.IsServer)
        {
            UpdateManager(player, true);
            TriggerUpdateEvent(player, true);
        }
    }

    private void TankExitedConveyor(int player)
    {
        tanks[player] = false;

        if (BoltNetwork.IsServer)
        {
            UpdateManager(player, false);
            TriggerUpdateEvent(player, false);
        }
        else
        {
            // Exits are broadcast by clients as well as the server.
            TriggerUpdateEvent(player, false);
        }
    }

    private void UpdateManager(int player, bool active)
    {
    }

    private void TriggerUpdateEvent(int player, bool active)
    {
        // Nothing is sent in single-player; otherwise the event goes to all clients, reliably and
        // in order.
        if (!BoltNetwork.IsSinglePlayer)
        {
            var evnt = ConveyorUpdateEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
            evnt.Player = player;
            evnt.Active = active;
            evnt.Send();
        }
    }


}
