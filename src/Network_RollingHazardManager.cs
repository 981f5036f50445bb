/*
 * Synchronises a RollingHazardManager between server and clients in a Bolt session. The hazard's
 * spawn and despawn callbacks send reliable, ordered start and stop events. Once per second the
 * server also sends the travelled distance of every tracked object, unreliably, as packed floats.
 * Receivers match each event on the hazard's current world position, then spawn, remove, or
 * overwrite distances. In single-player Start skips all wiring, so hazard stays null and OnDestroy
 * checks it before unhooking.
 */
using Bolt;
using System;
using UnityEngine;

[RequireComponent(typeof(RollingHazardManager))]
public class Network_RollingHazardManager : GlobalEventListener
{
    RollingHazardManager hazard;

    /// <summary>
    /// Seconds between distance broadcasts. It is not serialized, so the inspector cannot change
    /// it.
    /// </summary>
    float updateInterval = 1f;
    float timer;

    #region Unity

    void Start()
    {
        if (BoltNetwork.IsSinglePlayer)
            return;
        hazard = GetComponent<RollingHazardManager>();
        hazard.OnSpawnObject += TriggerStartEvent;
        hazard.OnDespawnObject += TriggerStopEvent;
    }

    void OnDestroy()
    {
        if (hazard != null)
        {
            hazard.OnSpawnObject -= TriggerStartEvent;
            hazard.OnDespawnObject -= TriggerStopEvent;
        }
    }

    void Update()
    {
        // Only a running multiplayer server broadcasts, and clients receive these updates.
        if (!BoltNetwork.IsRunning || BoltNetwork.IsSinglePlayer || BoltNetwork.IsClient)
            return;
        timer += Time.deltaTime;

        if (timer >= updateInterval)
        {
            timer = 0f;
            TriggerUpdateEvent();
        }
    }

    #endregion

    #region Bolt

    public override void OnEvent(RollingHazardUpdateEvent evnt)
    {
        if (evnt.ID != hazard.transform.position)
            return;

        ProtocolTokens.ByteArrayToken token = (ProtocolTokens.ByteArrayToken)evnt.Distance;
        if (token == null || token.array == null)
            return;

        // Floats take 4 bytes, so the count is capped by the byte length, e.g. 3 reported objects
        // with an 8-byte token yield 2 distances.
        int count = Mathf.Max(0, Mathf.Min(evnt.ActiveObjectsCount, token.array.Length / 4));
        float[] distance = new float[count];

        for (int i = 0; i < distance.Length; i++)
        {
            distance[i] = BitConverter.ToSingle(token.array, i * 4);
        }

        hazard.SetAllDistanceTraveled(distance);
    }

    public override void OnEvent(RollingHazardStartEvent evnt)
    {
        if (evnt.ID != hazard.transform.position)
            return;

        hazard.SpawnObjectFromEvent();
    }

    public override void OnEvent(RollingHazardStopEvent evnt)
    {
        if (evnt.ID != hazard.transform.position)
            return;

        // Index and ObjectCount come from the sender's despawn callback, so the receiver removes
        // the matching entry.
        hazard.RemoveObjectFromEvent(evnt.Index, evnt.ObjectCount);
    }

    #endregion

    #region Tools
    void TriggerUpdateEvent()
    {
        if (!BoltNetwork.IsRunning)
            return;

        float[] dist = hazard.GetDistanceTraveledArray();
        if (dist.Length == 0)
            return;

        byte[] distByte = new byte[dist.Length * 4];
        Buffer.BlockCopy(dist, 0, distByte, 0, distByte.Length);

        ProtocolTokens.ByteArrayToken distToken = new ProtocolTokens.ByteArrayToken();
        distToken.count = distByte.Length;
        distToken.array = distByte;

        RollingHazardUpdateEvent evnt = RollingHazardUpdateEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.Unreliable);
        evnt.Distance = distToken;
        evnt.ID = hazard.transform.position;
        evnt.ServerFrame = BoltNetwork.ServerFrame;
        // Equals the number of floats packed, which lets receivers size their array.
        evnt.ActiveObjectsCount = dist.Length;
        evnt.Send();
    }

    void TriggerStartEvent(int i)
    {
        if (!BoltNetwork.IsRunning)
            return;

        RollingHazardStartEvent evnt = RollingHazardStartEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        evnt.ID = hazard.transform.position;
        evnt.Index = i;
        evnt.Send();
    }

    void TriggerStopEvent(int i, int count)
    {
        if (!BoltNetwork.IsRunning)
            return;

        RollingHazardStopEvent evnt = RollingHazardStopEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.ReliableOrdered);
        evnt.ID = hazard.transform.position;
        evnt.Index = i;
        evnt.ObjectCount = count;
        evnt.Send();
    }
    #endregion
}
