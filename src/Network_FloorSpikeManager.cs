/*
 * Keeps a floor-spike group's timer and state in step between peers, and can send which spikes are
 * active. The ID is the position of the manager's first editor spike, read in Start, and any
 * incoming event with a different ID is ignored. Manager updates are sent unreliably with a timer
 * and an integer state. Receivers apply them only when their own timer has drifted past
 * errorMargin. Active-spike flags travel as one byte per bool in a byte-array token.
 */
using Bolt;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(FloorSpikeManager))]
public class Network_FloorSpikeManager : GlobalEventListener
{
    FloorSpikeManager manager;
    Vector3 id = Vector3.zero;

    /// <summary>
    /// Tolerated timer drift before a received update overrides local timers: with 0.1, a local
    /// 1.05 against a received 1.0 is kept, while 1.25 against 1.0 resyncs.
    /// </summary>
    [SerializeField] float errorMargin = 0.1f;

    public override void OnEvent(FloorSpikeUpdateEvent evnt)
    {
        if (evnt.ID != id)
            return;

        if (Mathf.Abs(manager.Timer - evnt.Timer) > errorMargin)
        {
            manager.UpdateTimers(evnt.Timer);
            manager.UpdateStates(evnt.EnumState);
        }
    }

    public override void OnEvent(FloorSpikeActivateEvent evnt)
    {
        if (evnt.ID != id)
            return;

        ProtocolTokens.ByteArrayToken token = (ProtocolTokens.ByteArrayToken)evnt.Token;
        if (token == null || token.array == null)
            return;

        // The count is capped by the array length so ToBoolean never reads past the end, e.g.
        // count 5 with a 4-byte array yields 4 flags.
        bool[] triggedSpikes = new bool[Mathf.Max(0, Mathf.Min(token.count / 1, token.array.Length))];

        for (int i = 0; i < triggedSpikes.Length; i++)
        {
            triggedSpikes[i] = BitConverter.ToBoolean(token.array, i * 1);
        }

        manager.UpdateActiveSpikes(triggedSpikes);
    }

    private void Start()
    {
        if (manager == null)
        {
            manager = GetComponent<FloorSpikeManager>();
        }

        manager.OnUpdate += TriggerFloorSpikeUpdateEvent;

        // If editorSpikes is null, id stays Vector3.zero.
        if (manager.editorSpikes != null)
            id = manager.editorSpikes[0].position;
    }

    void OnDestroy()
    {
        manager.OnUpdate -= TriggerFloorSpikeUpdateEvent;
    }

    void TriggerFloorSpikeUpdateEvent(float f, int i)
    {
        if (manager.editorSpikes == null)
            return;

        FloorSpikeUpdateEvent evnt = FloorSpikeUpdateEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.Unreliable);

        evnt.ID = id;
        evnt.Timer = f;
        evnt.EnumState = i;
        evnt.Send();
    }

    void TriggerFloorSpikeActivateEvent()
    {
        bool[] triggeredSpikes = manager.TriggeredSpikes;

        byte[] triggeredSpikesByte = new byte[triggeredSpikes.Length];
        // BlockCopy copies the raw bytes of the bool array, one byte per flag, so the byte length
        // equals the flag count.
        Buffer.BlockCopy(triggeredSpikes, 0, triggeredSpikesByte, 0, triggeredSpikesByte.Length);

        ProtocolTokens.ByteArrayToken outbound = new ProtocolTokens.ByteArrayToken();
        outbound.count = triggeredSpikesByte.Length;
        outbound.array = triggeredSpikesByte;

        FloorSpikeActivateEvent evnt = FloorSpikeActivateEvent.Create(GlobalTargets.OnlyClients, ReliabilityModes.Unreliable);

        evnt.ID = id;
        evnt.Token = outbound;
        evnt.Send();
    }
}
