/*
 * Lets the host open or close its session: ToggleSessionPrivacy writes the flag into the shared
 * server info and, on a running server, pushes it through the matchmaking component found in
 * Start.
 */
using UnityEngine;

public class Network_SessionManager : MonoBehaviour
{
    private Network_Matchmaking matchmaking;

    private void Start()
    {
        matchmaking = GetComponent<Network_Matchmaking>();
    }

    public void ToggleSessionPrivacy(bool isOpen)
    {
        InitBolt.ServerInfo["open"] = isOpen;
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer) 
            matchmaking.UpdateSession(InitBolt.ServerInfo);
    }
    
    public void GetRoomProperties()
    {}
    
    public void AddSessionProperty(string id, object data)
    {}
}
