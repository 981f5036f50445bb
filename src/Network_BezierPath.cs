/*
 * Keeps the followers of a Bezier path in step over Bolt. On the host, every updateInterval
 * seconds, it packs the travelled distances from the sibling BezierCurveSaveUtility into bytes and
 * sends them unreliably to all clients. Receivers whose ID matches unpack the floats and pass them
 * to the utility with errorMargin.
 */
using UnityEngine;
using Bolt;
using System;


public class Network_BezierPath : GlobalEventListener
{
    [SerializeField]
    private float errorMargin = 0.2f;
    private Vector3 id;
    private BezierCurveSaveUtility curveUtility;

    private float updateInterval = 1f;
    private float timer;

    private void Start()
    {
        if (curveUtility == null)
        {
            curveUtility = GetComponent<BezierCurveSaveUtility>();
        }
        if (curveUtility.points.Count > 0)
        {
            // The path's first point serves as its network ID; with no points the ID stays zero.
            id = curveUtility.points[0];
        }
    }

    private void Update()
    {
        if (!BoltNetwork.IsRunning || BoltNetwork.IsSinglePlayer || BoltNetwork.IsClient)
        {
            return;
        }

        timer += Time.deltaTime;

        if (timer >= updateInterval)
        {
            // Resetting to zero drops any overshoot, so intervals may stretch slightly.
            timer = 0;
            TriggerUpdateEvent();
        }
    }

    public override void OnEvent (CurveFollowerUpdateEvent evnt)
    {
        if (evnt.ID != id)
        {
            return;
        }
        ProtocolTokens.ByteArrayToken byteToken = evnt.DistanceTravelled as ProtocolTokens.ByteArrayToken;
        if (byteToken == null || byteToken.array == null)
        {
            return;
        }
        // Rejects counts larger than the buffer holds; 12 bytes allow at most 3 floats.
        if (evnt.ObjectCount < 0 || evnt.ObjectCount > byteToken.array.Length / sizeof(float))
        {
            return;
        }
        float[] myArray = new float[evnt.ObjectCount];

        for (int i = 0; i < myArray.Length; i++)
        {
            // Reads back the raw float bytes that BlockCopy wrote on the sender, in machine byte
            // order.
            myArray[i] = System.BitConverter.ToSingle(byteToken.array, i * sizeof(float));
        }

        curveUtility.SetAllDistanceTravelled(myArray, errorMargin);
    }

    private void TriggerUpdateEvent()
    {
        float[] allDistances = curveUtility.GetDistanceTravelledArray();
        if (allDistances.Length == 0)
        {
            return;
        }
        byte[] buffer = new byte[allDistances.Length * sizeof(float)];
        Buffer.BlockCopy(allDistances, 0, buffer, 0, buffer.Length);
        ProtocolTokens.ByteArrayToken token = new ProtocolTokens.ByteArrayToken();
        token.count = buffer.Length;
        token.array = buffer;

        // Unreliable delivery is used because each update replaces the previous one.
        var customEvent = CurveFollowerUpdateEvent.Create(GlobalTargets.AllClients, ReliabilityModes.Unreliable);
        customEvent.ID = id;
        customEvent.DistanceTravelled = token;
        customEvent.ObjectCount = allDistances.Length;
        customEvent.Send();
    }
}
