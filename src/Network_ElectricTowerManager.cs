/*
 * Relays the start and stop of electric connections from this peer to all clients. When Bolt is
 * running, Start hooks the sibling ElectricTowerManager's start and stop callbacks, and each one
 * sends a reliable, ordered event that carries a Vector3 ID. Incoming events of either type pass
 * their ID back to the matching manager method.
 */
using Bolt;
using UnityEngine;

public class Network_ElectricTowerManager : GlobalEventListener
{
    ElectricTowerManager manager;
    /// <summary>
    /// Set only after the handlers are attached, so OnDestroy skips unhooking when Start returned
    /// early and manager was never fetched.
    /// </summary>
    bool subscribed;

    private void Start()
    {
        if (!BoltNetwork.IsRunning)
            return;

        if (manager == null)
        {
            manager = GetComponent<ElectricTowerManager>();
        }

        SubToEvents();
    }

    void OnDestroy()
    {
        UnsubToEvents();
    }

    void SubToEvents()
    {
        manager.OnStartConnection += SendStartConnectionEvent;
        manager.OnStopConnection += SendStopConnectionEvent;
        subscribed = true;
    }
    void UnsubToEvents()
    {
        if (!subscribed)
            return;

        manager.OnStartConnection -= SendStartConnectionEvent;
        manager.OnStopConnection -= SendStopConnectionEvent;
    }

    void SendStartConnectionEvent(Vector3 id)
    {
        // OnlyClients with ReliableOrdered means each start reaches every client once, in send
        // order relative to stop events.
        ElectricConnectionStartEvent evnt = ElectricConnectionStartEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);

        evnt.ID = id;
        evnt.Send();
    }
    void SendStopConnectionEvent(Vector3 id)
    {
        ElectricConnectionStopEvent evnt = ElectricConnectionStopEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);

        evnt.ID = id;
        evnt.Send();
    }

    public override void OnEvent(ElectricConnectionStartEvent evnt)
    {
        manager.CreateConnectionFromEvent(evnt.ID);
    }

    public override void OnEvent(ElectricConnectionStopEvent evnt)
    {
        manager.ClearActiveConnectionsFromEvent(evnt.ID);
    }
}
