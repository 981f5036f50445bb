/*
 * Keeps an ElectricRing in step over Bolt, identifying it by its world position. The ring's emit
 * and stop callbacks become start and stop events for all clients. Once per second a running
 * multiplayer server also sends the active ring's index, travelled distance, server frame and
 * segment flags packed as bytes. Receivers apply the segments and correct the distance only when
 * it is off by more than errorMargin, passing the number of server frames since the previous
 * update.
 */
using UnityEngine;
using Bolt;

using System;
using static ProtocolTokens;

public class Network_ElectricRing : GlobalEventListener
{
    Vector3 id;
    ElectricRing ring;

    float errorMargin = .1f;

    float timer = 0f;
    float eventInterval = 1f;
    /// <summary>
    /// Server frame of the last update received, used to work out the frame gap.
    /// </summary>
    float serverFrame = 0;

    public override void OnEvent(ElectricRingUpdateEvent evnt)
    {
        if (id != evnt.ID)
            return;

        var active = evnt.ActiveSegments as ByteArrayToken;
        if (active == null || active.array == null)
            return;

        var convertedSegments = new bool[ring.Density];
        // Copies only as many flags as both arrays hold: a shorter payload leaves the rest false,
        // and a longer one is cut to ring.Density.
        int available = Math.Min(convertedSegments.Length, active.array.Length);
        for (int i = 0; i < available; i++)
        {
            // Each byte holds one segment; any nonzero byte reads as true.
            convertedSegments[i] = BitConverter.ToBoolean(active.array, i);
        }

        ring.SetActiveSegments(evnt.Index, convertedSegments);

        
        // E.g. a local 5.0 against a server 5.3 differs by 0.3, more than 0.1, and is corrected;
        // 5.05 would be left alone.
        if (Mathf.Abs(ring.GetRingDistance(evnt.Index) - evnt.DistanceTraveled) > errorMargin)
        {
            // The last argument is the number of frames since the previous update; on the first
            // update it is the whole server frame, since serverFrame starts at 0.
            ring.SetDistanceTraveled(evnt.Index, evnt.DistanceTraveled, evnt.ServerFrame - serverFrame);
        }

        serverFrame = evnt.ServerFrame;

    }

    public override void OnEvent(ElectricRingStartEvent evnt)
    {
        if (id != evnt.ID)
            return;

        ring.ForceEmit(evnt.Index);
    }

    public override void OnEvent(ElectricRingStopEvent evnt)
    {
        if (id != evnt.ID)
            return;

        ring.DeactivateRing(evnt.Index);
    }

    private void Start()
    {
        id = transform.position;
        ring = GetComponent<ElectricRing>();

        ring.OnEmit += TriggerEmitEvent;
        ring.OnStopEmit += TriggerStopEmitEvent;
    }



    void Update()
    {
        // Only a running multiplayer server sends periodic updates.
        if (!BoltNetwork.IsRunning || BoltNetwork.IsClient || BoltNetwork.IsSinglePlayer)
            return;


        timer += Time.deltaTime;
        if (timer >= eventInterval)
        {
            timer = 0;
            TriggerUpdateEvent(ring.GetActiveRing());
        }
    }

    private void OnDestroy()
    {
        ring.OnEmit -= TriggerEmitEvent;
        ring.OnStopEmit -= TriggerStopEmitEvent;
    }

    void TriggerUpdateEvent(int index)
    {
        var activeSegments = ring.GetActiveSegments();
        // An empty segment array sends nothing, so receivers keep their current state.
        if (activeSegments.Length == 0)
            return;
        var segments = new byte[activeSegments.Length];
        // Buffer.BlockCopy copies one byte per bool, so byte i holds segment i as 0 or 1.
        Buffer.BlockCopy(activeSegments, 0, segments, 0, segments.Length);
        var byteArray = new ByteArrayToken();
        byteArray.count = activeSegments.Length;
        byteArray.array = segments;

        // Periodic updates are sent unreliably, and a new one follows after the next interval.
        var evnt = ElectricRingUpdateEvent.Create(GlobalTargets.AllClients, ReliabilityModes.Unreliable);
        evnt.DistanceTraveled = ring.GetRingDistance(index);
        evnt.Index = index;
        evnt.ServerFrame = BoltNetwork.ServerFrame;
        evnt.ID = id;
        evnt.ActiveSegments = byteArray;
        evnt.Send();
    }

    void TriggerEmitEvent(int index)
    {
        var evnt = ElectricRingStartEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
        evnt.ID = id;
        evnt.Index = index;
        evnt.Send();
    }

    void TriggerStopEmitEvent(int i)
    {
        var evnt = ElectricRingStopEvent.Create(GlobalTargets.AllClients, ReliabilityModes.Unreliable);
        evnt.ID = id;
        evnt.Index = i;
        evnt.Send();
    }
}
