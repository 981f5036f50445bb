/*
 * Shows the host's join ID as an on-screen IMGUI label while this process runs as server, and
 * keeps a list of session IDs from Bolt session-list updates. OnGUI redraws the label on every GUI
 * pass, and the initializer-state handler also draws it once when given the Started state.
 */
using System;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;

public class BoltInfoUI : GlobalEventListener
{
    List<Guid> sessions = new List<Guid>();
    void OnDestroy()
    {
    }

    void OnInitializerStateChanged(InitBolt.InitializerState state)
    {
        if (state == InitBolt.InitializerState.Started)
        {
            DisplayServerInfo();
        }
    }

    public override void SessionListUpdated(Map<Guid, UdpSession> sessionList)
    {
        // Cleared first so the list mirrors only the latest update instead of piling up IDs from
        // earlier ones.
        sessions.Clear();

        foreach (KeyValuePair<Guid, UdpSession> session in sessionList)
        {
            sessions.Add(session.Key);
        }
    }

    void OnGUI()
    {
        DisplayServerInfo();
    }

    void DisplayServerInfo()
    {
        if (BoltNetwork.IsServer && InitBolt.ServerInfo != null)
        {
            DisplayLabel("Server Join ID: ", InitBolt.ServerInfo.CustomRoomProperties["id"].ToString());
        }
    }

    void DisplayLabel(string description, string data)
    {
        // An empty value draws no label at all, not even the description.
        if (data.Length == 0) return;
        GUILayout.Label(description + " " + data);
    }
}
