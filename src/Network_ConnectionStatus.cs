using System;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;
using Photon.Realtime;
using static Utils;

/// <summary>
/// Network status manager
/// </summary>
public class Network_ConnectionStatus : GlobalEventListener, IConnectionCallbacks
{
    public LoadBalancingClient loadBalancingClient;
    private RegionHandler handler = new RegionHandler();       // Internet region handler
    private List<Region> regions = new List<Region>();         // List of available regions

    private float timer;

    private float playerCountTimer;


    public static Action<bool, DisconnectCause> OnConnectionStatusChanged = null;
    public static Action<bool> OnInternetAvailableChanged = null;

    //Experimental feature: event for when connection to host is lost, use to trigger host migration if shutdown begin is not triggered
    public static Action OnConnectionToServerHostLost = null;

    public static bool HasInternet => Instance == null || Instance.internetAvailable;

    public static bool ConnectedToBoltServer => Instance != null && Instance.connectedToServer;
    private bool internetAvailable = true;
    private bool connectedToServer = false;
    private bool connectedToServerHost = false;

    /// <summary>
    /// This default is overwritten in Initialize as (maxRetries + 1) * retryTime, which is (3 + 1)
    /// * 1.5 = 6 seconds.
    /// </summary>
    private float timeBeforeNoInternetTrigger = 3f;

    //Ping settings
    private Ping ping = null;
    private float timeSinceLastResponse = 0f;
    private float responseTimer = 0f;
    private float pingTimer = 0f;
    private float pingFrequency = 1f;
    private float retryTime = 1.5f;
    private int retries = 0;
    private int maxRetries = 3;
    const string CONST_PING_ADDRESS = "8.8.8.8"; //Used to test internet connection

    //Aborted disconnect attempts timer: used to determine if client has disconnected from server for expereimental host migration trigger feature.
    Timer disconnectedFromServerHostOffset = new Timer(1f);

    public override bool PersistBetweenStartupAndShutdown()
    {
        return true;
    }
    public static Network_ConnectionStatus Instance;

    private bool initialized = false;

    public void Awake()
    {
        // The flag keeps a second Awake from creating another LoadBalancingClient and starting a
        // second name-server connection.
        if (!initialized) Initialize();
    }

    void Initialize()
    {
        Instance = this;
        timeBeforeNoInternetTrigger = (maxRetries + 1) * retryTime; //How long before we start sending disconnect events to other systems that need to know.
        loadBalancingClient = new LoadBalancingClient(); // Create the photon client instance
        // This must be registered before ConnectToNameServer so that OnConnected and
        // OnDisconnected reach this object.
        loadBalancingClient.AddCallbackTarget(this); // Callbacks would not fire without connecting!  
        loadBalancingClient.AppId = BoltRuntimeSettings.instance.photonAppId; //Set AppId setting in bolt global settings (note: using instance bc getter doesnt work)
        ConnectToNameServer();
        Ping();
        initialized = true;
    }

    private void Update()
    {
        UpdateLoadBalancingClient();
        CheckInternetConnectivity();
        CheckServerHostConnection();
    }

    void CheckServerHostConnection()
    {
        if (BoltNetwork.IsConnected && BoltNetwork.IsClient && BoltNetwork.Server != null) //Only perform check if client is connected
        {
            //Check current inbound traffic
            float outBound = BoltNetwork.Server.BitsPerSecondIn;
            
            //If no traffic from other host detected, start tracking time.
            if (outBound == 0)
            {
                // The timer restarts only on the change from connected to silent, so it keeps
                // counting through a run of silent frames.
                if (connectedToServerHost) //Set to false to not start counter when already counting
                {
                    connectedToServerHost = false;
                    disconnectedFromServerHostOffset.ResetTimer();

                }
                if (!disconnectedFromServerHostOffset.DurationReached)
                {
                    disconnectedFromServerHostOffset.Update();
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("Update disconnect timer");
                }
                //Timer duration has elapsed, count it as a disconnected host
                else
                {
                    // The Active check means the lost-host event fires once per silent spell.
                    // Traffic cancels the timer, and a new silent spell resets it.
                    if (disconnectedFromServerHostOffset.Active)
                    {
                        OnConnectionToServerHostLost?.Invoke(); //Invoke the event only one time
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("Connection To Server Lost");
                    }
                }
            }
            //Other host responding with data, reset timer and mark host as connected.
            else if (!connectedToServerHost && outBound > 0)
            {
                connectedToServerHost = true;
                disconnectedFromServerHostOffset.Cancel();
            }
        }
        //Reset timer if bolt disconnects while counting.
        else
        {
            if (disconnectedFromServerHostOffset.Active)
            {
                disconnectedFromServerHostOffset.Cancel();
            }
        }
    }

    void UpdateLoadBalancingClient()
    {
        timer += Time.deltaTime;
        // Service runs at most about ten times a second. The timer is set back to 0, so any time
        // left over is dropped.
        if (timer >= 0.1f) // Tick the client 10 times a second
        {
            loadBalancingClient.Service();
            timer = 0;
        }
    }

    void CheckInternetConnectivity()
    {
        // When the device reports no reachability, the ping logic is skipped and the status goes
        // straight to offline.
        if (Application.internetReachability == NetworkReachability.NotReachable) // Unity's built in internet reachability check
        {
            ChangeInternetAvailabilityStatus(false);
            return;
        }

        pingTimer += Time.deltaTime;

        // The response timer stops at the threshold, so it does not grow without end while
        // offline.
        if (responseTimer < timeBeforeNoInternetTrigger)
        {
            responseTimer += Time.deltaTime;
        }

        //Ping when we are offline
        if (!internetAvailable && pingTimer > timeBeforeNoInternetTrigger)
        {
            Ping();
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("Pinging for internet connection while in offline mode");
        }

        //Retry ping if we have not heard back from ping
        if (internetAvailable && pingTimer > retryTime && retries < maxRetries)
        {
            Ping();
            retries++;
        }

        // A finished ping with a reply counts as proof of internet. It resets the retry and timeout counters
        // and starts the next ping at once.
        if (ping.isDone && ping.time >= 0)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("Pinged Google.com in " + ping.time + " ms");
            Ping(); //Ping again
            responseTimer = 0f;
            retries = 0;
            ChangeInternetAvailabilityStatus(true);
        }
        if (internetAvailable && responseTimer >= timeBeforeNoInternetTrigger)
        {
            ChangeInternetAvailabilityStatus(false);
        }
    }

    void Ping()
    {
        // The running ping is destroyed before a new one replaces it, so only one ping is active
        // at a time.
        if (ping != null) ping.DestroyPing();
        ping = new Ping(CONST_PING_ADDRESS);
        pingTimer = 0f;
    }


    private void OnDestroy()
    {
        loadBalancingClient.RemoveCallbackTarget(this);
    }

    public void ChangeInternetAvailabilityStatus(bool status)
    {
        if (status != this.internetAvailable)
        {
            this.internetAvailable = status;
            Debug.Log(status ? "<color=green>Internet is available</color>" : "<color=red>Internet is unavailable</color>");
            OnInternetAvailableChanged?.Invoke(this.internetAvailable);
        }

        // This runs even when the status did not change, so each offline report starts a new ping.
        if (!this.internetAvailable)
        {
            Ping();
        }
    }

    public void ConnectToNameServer()
    {
        if (loadBalancingClient.ConnectToNameServer())
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("<color=green>Connecting to photon cloud</color>");
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("<color=red>Failed connecting to photon cloud</color>");
        }
    }

    #region IConnectionCallbacks implementation

    public void OnConnected()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("<color=green>Connected to photon cloud</color>");
        ChangeInternetAvailabilityStatus(true);
        ChangeConnectionStatus(true, DisconnectCause.None);
    }

    public void OnDisconnected(DisconnectCause cause)
    {
        ChangeConnectionStatus(false, cause);
        // A cloud disconnect is also treated as internet loss. It can be restored only by a
        // successful ping or a reconnect.
        ChangeInternetAvailabilityStatus(false);
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NETWORK_STATUS)) Debug.Log("<color=yellow>ConnectionStatus -> Disconnected</color>");
    }

    void ChangeConnectionStatus(bool status, DisconnectCause cause)
    {
        this.connectedToServer = status;
        OnConnectionStatusChanged?.Invoke(status, cause);
    }

    public override void BoltShutdownBegin(AddCallback registerDoneCallback)
    {
        disconnectedFromServerHostOffset.Cancel();
    }

    public override void Connected(BoltConnection connection)
    {
        if (BoltNetwork.IsClient)
        {
            // When a client connects, the host-silence timer restarts so that silence from an
            // earlier session does not carry over.
            disconnectedFromServerHostOffset.ResetTimer();
        }
    }

    public void OnConnectedToMaster() { }
    public void OnCustomAuthenticationFailed(string debugMessage) { }
    public void OnCustomAuthenticationResponse(Dictionary<string, object> data) { }
    public void OnRegionListReceived(RegionHandler regionHandler) { }
    public void OnPingResults(RegionHandler regionHandler) { }
    #endregion
}
