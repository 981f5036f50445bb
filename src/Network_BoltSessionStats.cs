/*
 * Totals players and rooms across the session list that Bolt delivers and stores both totals in
 * public static fields. The listener persists between Bolt startup and shutdown, so the counts
 * keep refreshing across network restarts.
 */
using System;
using UdpKit;
using UnityEngine;

public class Network_BoltSessionStats : Bolt.GlobalEventListener
{
    private Map<Guid, UdpSession> sessionList = new Map<Guid, UdpSession>();

    float timer = 0;
    float updateFrequency = 5f;

    bool currentlyUpdating = false;

    public static int currentPlayerCount;
    public static int currentRoomCount;


    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }

    public override void SessionListUpdated(Map<Guid, UdpSession> sessionList)
    {
        GatherStatsFromSessionList(sessionList);
    }

    private void GatherStatsFromSessionList(Map<Guid, UdpSession> sessionList)
    {
        // Both counts reset on every update, so sessions that drop off the list stop contributing.
        // An empty list yields zero players and zero rooms.
        currentPlayerCount = 0;
        currentRoomCount = 0;

        foreach (var session in sessionList)
        {
            var photonSession = session.Value;

            currentPlayerCount += photonSession.ConnectionsCurrent;
            currentRoomCount++;
        }
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS))
        {
            Debug.Log($"---> playercount: {currentPlayerCount}  -   RoomCount: {currentRoomCount}");
        }

        timer = 0;
    }
}
