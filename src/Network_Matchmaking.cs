using Bolt;
using Bolt.Matchmaking;
using Bolt.Photon;
using Rewired;
using System;
using System.Collections.Generic;
using UdpKit;
using UdpKit.platform.photon;
using UnityEngine;

/// <summary>
/// Wraps Bolt matchmaking for the host (create and update) and the client (join by match name, by
/// 6-digit ID, or quick join). It retries failed attempts and times out searches.
/// </summary>
public class Network_Matchmaking : GlobalEventListener
{
    //==== General ====//

    // Can only be changed inside script
    private string lastSavedJoinID = "";

    private string matchName = "";

    /// <summary>
    /// Function is called with multiple parameters if session connection was successful:
    /// <para/> Parameter 1: Session that is being joined
    /// <para/> Parameter 2: Protocol token that is being sent if joined
    /// </summary>
    public Action<PhotonSession, IProtocolToken> OnSessionConnectionSuccess;
    /// <summary>
    /// Function is called with the token as parameter when session connection failed.
    /// </summary>
    public Action<IProtocolToken> OnSessionConnectionFailed;
    /// <summary>
    /// Function is called with creation success.
    /// </summary>
    public Action<string> OnSessionCreationSuccess;
    /// <summary>
    /// Function is called with creation failed.
    /// </summary>
    public Action OnSessionCreationFailed;
    /// <summary>
    /// Function is called when searching for a session failed.
    /// </summary>
    public Action OnSearchForSessionFailed;
    /// <summary>
    /// Function is being called when ID is incorrect or session was not found.
    /// </summary>
    public Action OnJoinViaIDFailed;

    /// <summary>
    /// Boolean that holds whether or not local client has joined a session.
    /// </summary>
    public bool JoinedSession {
        get {
            return joinedSession;
        }
        set {
            joinedSession = value;
        }
    }

    /// <summary>
    /// Describes on which object will be searched for.
    /// </summary>
    public enum JoinMethod {
        MatchName,
        ID,
        QuickJoin
    }

    /// <summary>
    /// Represents the method that is used to join a session.
    /// </summary>
    [HideInInspector]
    public JoinMethod joinMethod = JoinMethod.QuickJoin;

    /// <summary>
    /// The current searching time before giving up and joining a new session.
    /// </summary>
    [SerializeField]
    private float maxSearchTime = 15f;

    /// <summary>
    /// How often is connector allowed to retry search until giving up.
    /// </summary>
    [SerializeField]
    private int maxRetries = 5;

    /// <summary>
    /// Boolean that defines if it is the first attempt of finding a session.
    /// </summary>
    private bool FirstAttempt { get; set; } = true;

    //==== Network Data ====//

    /// <summary>
    /// Contains current session information.
    /// </summary>
    public UdpSession CurrentSession {
        get {
            return BoltMatchmaking.CurrentSession;
        }
    }

    private ProtocolTokens.ConnectionInfo lastSavedConnectionInfo = null;
    private UdpSessionFilter lastSavedFilter = null;
    private PhotonRoomProperties roomProperties = null;

    private Player rewiredPlayer;

    private float timer = 0f;
    private int retries = 0;
    private bool attemptingConnection = false;
    private bool searchingForSession = false;
    private bool joinedSession = false;

    //==== Main Methods ====//

    private void Update() {
        // Searching is paused while host migration runs, so the timer and cancel input are frozen.
        if (searchingForSession && !Network_HostMigration.hostMigrationOngoing) {
            if (!attemptingConnection) {
                // Cancelling is only possible for ID joins, and only before a connection attempt
                // has started.
                if (rewiredPlayer.GetButtonDown(RewiredInputStrings.onlineCancel) && joinMethod == JoinMethod.ID) {
                    // Cancel search if not attempting to connect
                    searchingForSession = false;
                    timer = 0f;
                    retries = 0;
                    FirstAttempt = false;
                    // Callback
                    OnJoinViaIDFailed?.Invoke();
                }

                // Time counts only while no connection attempt is in flight.
                timer += Time.deltaTime;
            }

            // If nothing was found after a certain amount of time, then stop looking.
            if (timer > maxSearchTime && joinMethod != JoinMethod.QuickJoin) {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                    Debug.LogError("Timed out while searching for session");
                }
                // Cancel search if not attempting to connect
                searchingForSession = false;
                timer = 0f;
                retries = 0;

                if (joinMethod == JoinMethod.ID) {
                    FirstAttempt = false;
                    OnJoinViaIDFailed?.Invoke();
                }

            }
        }
    }

    public override void BoltStartDone() {
        FirstAttempt = true;
        if (rewiredPlayer == null) {
            rewiredPlayer = ReInput.players.GetPlayer(0);
        }
    }

    /// <summary>
    /// Creates a session with matchName equal to 'id'. Triggers SessionCreated() when successful.
    /// </summary>
    /// <param name="id">The id (matchname) of the session.</param>
    public void CreateSession(string id, PhotonRoomProperties token = null) {
        if (BoltNetwork.IsServer) {
            roomProperties = token;

            // Set session name
            if (id == "") {
                matchName = System.Guid.NewGuid().ToString();
            } else {
                matchName = id;
            }

            // Attempt to create session and then trigger OnSessionCreated
            BoltMatchmaking.CreateSession(matchName, roomProperties);
        } else {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.LogError("Could not create session due to not being Server");
            }
        }
    }

    public void UpdateSession(IProtocolToken token) {
        if (BoltNetwork.IsServer) {
            BoltMatchmaking.UpdateSession(token);
        } else {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.LogError("Could not update session due to not being Server");
            }
        }
    }

    /// <summary>
    /// Looks for specific session via matchname and joins it once found. Triggers SessionConnected() when successful.
    /// </summary>
    /// <param name="id">The id (matchname) of the session.</param>
    public void JoinSessionViaMatchName(string id, ProtocolTokens.ConnectionInfo token = null) {
        if (BoltNetwork.IsClient) {
            joinMethod = JoinMethod.MatchName;
            lastSavedConnectionInfo = token;
            lastSavedJoinID = id;
            SetStatesBeforeSearch();

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Trying to join session via Match Name: " + id);
            }

            // Try to join session. Connect token may or may not be used. SessionsListUpdated() while be called if sessions will be found.
            BoltMatchmaking.JoinSession(id, token);
        } else {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.LogError("Could not join session due to not being Client");
            }
        }
    }

    /// <summary>
    /// Looks for specific session via 6-digit ID and joins it once found. Triggers SessionConnected() when successful.
    /// </summary>
    /// <param name="id">The 6-digit ID.</param>
    public void JoinSessionViaID(string id, ProtocolTokens.ConnectionInfo token = null) {
        if (BoltNetwork.IsClient) {
            joinMethod = JoinMethod.ID;
            if (token != null) {
                lastSavedConnectionInfo = token;
            }
            lastSavedJoinID = id;
            SetStatesBeforeSearch();

            // Only a repeat attempt during an active search scans the current list right away. The
            // first attempt waits for SessionListUpdated.
            if (!FirstAttempt && searchingForSession) {
                foreach (KeyValuePair<Guid, UdpSession> keyValue in BoltNetwork.SessionList) {
                    // Every PhotonSession in the list must carry an "id" property. A missing key
                    // or a non-Photon session throws here.
                    if ((keyValue.Value as PhotonSession).Properties["id"].ToString() == lastSavedJoinID) {
                        BoltMatchmaking.JoinSession(keyValue.Value, lastSavedConnectionInfo);
                    }
                }

                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                    Debug.Log("Trying to join session with 6-digit ID: " + id);
                }
            }
        } else {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.LogError("Could not join session due to not being Client");
            }
        }
    }

    private void SetStatesBeforeSearch() {
        attemptingConnection = false;
        searchingForSession = true;
        timer = 0f;
    }

    /// <summary>
    /// Looks for random session and joins it once found. Triggers SessionConnected() when successful.
    /// </summary>
    public void JoinRandomSession(string id = "", ProtocolTokens.ConnectionInfo token = null) {
        if (BoltNetwork.IsClient) {
            joinMethod = JoinMethod.QuickJoin;
            lastSavedConnectionInfo = token;
            lastSavedJoinID = id;

            // Setup filter. Set Fillmode to start of room (only non-full rooms) because full rooms are not allowed to "join" (only observe)
            lastSavedFilter = new UdpSessionFilter();
            // Start fill mode plus the "open" filter picks only sessions that are open and have
            // free slots.
            lastSavedFilter.FillMode = UdpSessionFillMode.Start;
            lastSavedFilter["open"] = true;

            SetStatesBeforeSearch();
        } else {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.LogError("Could not join session due to not being Client");
            }
        }
    }

    public override void SessionListUpdated(Map<Guid, UdpSession> sessionList) {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
            Debug.Log("Session list updated. Current session count: " + sessionList.Count);
        }

        // Escape conditions
        if (JoinedSession) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Already joined a session");
            }
            return;
        }

        if (!searchingForSession) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Currently not searching for session -> return");
            }
            return;
        }

        if (attemptingConnection) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Already attemting connection");
            }
            return;
        }

        // Non-quick joins give up after maxRetries list updates that are either empty or have no
        // connection info. The counter is reset so the next search starts fresh.
        if (sessionList.Count == 0 || lastSavedConnectionInfo == null) {
            if (joinMethod != JoinMethod.QuickJoin) {
                if (retries >= maxRetries) {
                    retries = 0;
                    // Callback for search failed
                    OnSearchForSessionFailed?.Invoke();
                    return;
                }
            }
        }

        // Count interations, when no session is found, but one is used (when next retry is being scheduled)
        if (joinMethod != JoinMethod.QuickJoin) {
            retries++;
        }

        if (sessionList.Count == 0) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("No sessions to join");
            }
            return;
        }

        // Join method dependent behaviour
        if (joinMethod == JoinMethod.QuickJoin) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Trying to join via quick join");
            }
            BoltMatchmaking.JoinRandomSession(lastSavedFilter, lastSavedConnectionInfo);
        } else if (joinMethod == JoinMethod.ID) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Trying to join via 6-digit ID | " + lastSavedJoinID);
            }
            foreach (KeyValuePair<Guid, UdpSession> keyValue in sessionList) {
                PhotonSession session = keyValue.Value as PhotonSession;
                // attemptingConnection is set before joining, so further list updates are ignored
                // until the connect is refused or fails.
                if (session.Properties["id"].ToString() == lastSavedJoinID) {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                        Debug.Log("Found session with matching ID | isOpen = " + session.IsOpen.ToString());
                    }
                    attemptingConnection = true;
                    // Trying to join session
                    BoltMatchmaking.JoinSession(session, lastSavedConnectionInfo);
                }
            }
        } else if (joinMethod == JoinMethod.MatchName) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Trying to join via match name (rich pressence/host migration)");
            }
            // Match-name joins simply re-issue the join on each list update, keeping the search's
            // timer running.
            BoltMatchmaking.JoinSession(lastSavedJoinID, lastSavedConnectionInfo);
        }
    }

    /// <summary>
    /// A successful connect ends the search and clears the retry count before lobby callbacks run.
    /// </summary>
    public override void SessionConnected(UdpSession session, IProtocolToken token) {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
            Debug.Log("<color=yellow>Connected to session: </color>" + session.HostName);
        }

        searchingForSession = false;
        JoinedSession = true;
        retries = 0;

        PhotonSession newSession = (PhotonSession)session;
        // Callback for Lobby
        OnSessionConnectionSuccess?.Invoke(newSession, token);
    }

    public override void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token) {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
            Debug.Log("Attempting Connection to host");
        }

        attemptingConnection = true;
    }

    public override void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) {
        attemptingConnection = false;
    }

    public override void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token) {
        attemptingConnection = false;
    }

    public override void SessionConnectFailed(UdpSession session, IProtocolToken token) {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
            Debug.LogError("Failed to connect to session");
        }

        JoinedSession = false;
        FirstAttempt = false;

        // Only match-name joins are re-issued automatically. Other methods rely on later list
        // updates while retries remain.
        if (retries < maxRetries) {
            retries++;
            if (joinMethod == JoinMethod.MatchName) {
                JoinSessionViaMatchName(lastSavedJoinID, lastSavedConnectionInfo);
            }
        } else {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("<color=red>Out of retries</color>");
            }

            retries = 0;
            searchingForSession = false;
            // Running out of retries also ends any host migration, which re-enables the search
            // logic in Update.
            Network_HostMigration.hostMigrationOngoing = false;
            if (session != null && TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.LogError("Failed to join Session " + session.Id + " due to excessive retries");
            }
            // Callback for Lobby Failure
            if (joinMethod != JoinMethod.QuickJoin) {
                OnSessionConnectionFailed?.Invoke(token);
            }
        }
    }

    public override void SessionCreated(UdpSession session) {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
            Debug.Log("<color=yellow>Successfully created session: </color>" + session.HostName);
        }

        PhotonSession newSession = (PhotonSession)session;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
            Debug.Log("Session properties");
        }
        foreach (System.Collections.DictionaryEntry entry in newSession.Properties) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
                Debug.Log("Key: " + entry.Key.ToString() + ", Value: " + entry.Value.ToString());
            }
        }

        // Callback for Lobby
        OnSessionCreationSuccess?.Invoke(session.Id.ToString());
    }

    public override void SessionCreationFailed(UdpSession session) {
        // Callback for Lobby Failure
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MATCHMAKING)) {
            Debug.LogError("Failed to create session: " + session.HostName);
        }
        OnSessionCreationFailed?.Invoke();
    }
}
