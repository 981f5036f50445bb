/*
 * Keeps a separate Photon LoadBalancingClient connected to the name server and then to a region
 * master server, so the game can ping regions, switch region and show how many players are in
 * rooms. Initialize creates the client, registers this object for its connection callbacks and
 * starts the name server connection; Update then pumps the client with Service every 0.1 s, and
 * every callback below runs from inside that call. When the region list arrives the regions are
 * pinged, and RegionPingResult receives the results and forwards them to OnRegionPingUpdated.
 * Switching region takes two steps: ConnectToNewRegion stores the target and disconnects, and
 * OnDisconnected then connects to the stored region.
 */
using System;
using System.Collections.Generic;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public class Network_RegionManager : MonoBehaviour, IConnectionCallbacks
{
    /// <summary>
    /// Replaced with a new client in Initialize; every other method dereferences it, so Initialize
    /// has to run before them.
    /// </summary>
    public LoadBalancingClient loadBalancingClient;
    /// <summary>
    /// Passed to PingMinimumOfRegions as the completion callback; Initialize adds RegionPingResult
    /// to it, so ping results reach that method and any other subscriber.
    /// </summary>
    public Action<RegionHandler> OnPingResults;
    /// <summary>
    /// Raised by RegionPingResult once the enabled regions have been stored.
    /// </summary>
    public Action<RegionHandler> OnRegionPingUpdated;
    private RegionHandler handler = new RegionHandler();
    private List<Region> regions = new List<Region>();

    /// <summary>
    /// Accumulates frame time for the 0.1 s Service throttle.
    /// </summary>
    private float timer;
    /// <summary>
    /// Keeps Update from touching the client before Initialize has created it.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Counts up to playerCountUpdateInterval seconds; OnConnectedToMaster also resets it.
    /// </summary>
    private float playerCountUpdateTimer;
    public float playerCountUpdateInterval = 5.0f;
    /// <summary>
    /// True only while the in-game network menu is in the ONLINE state (set in MenuStateChanged).
    /// </summary>
    private bool updateOnlinePlayerCount = false;

    public TextMeshProUGUI playerCount;
    public TextMeshProUGUI debug_PlayersOnline;
    /// <summary>
    /// Region code kept between the Disconnect in ConnectToNewRegion and the reconnect in
    /// OnDisconnected.
    /// </summary>
    private string reconnectRegion = "";
    /// <summary>
    /// Last region asked for; it stays empty until a region is requested, and MenuToggled does
    /// nothing while it is empty.
    /// </summary>
    private string region = "";
    /// <summary>
    /// One-shot flag: only a disconnect started by ConnectToNewRegion leads to a reconnect.
    /// </summary>
    private bool reConnect;
        
    public void Initialize()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("Network_RegionManager()");

        // The three subscriptions are removed again in OnDestroy.
        OnPingResults += RegionPingResult;
        MenuNavigation.OnToggleMenu += MenuToggled;
        IngameNetworkMenu.OnMenuStateChanged += MenuStateChanged;

        // The callback target is added before connecting so that OnConnected and
        // OnRegionListReceived reach this object.
        loadBalancingClient = new LoadBalancingClient();
        loadBalancingClient.AddCallbackTarget(this);
        loadBalancingClient.AppId = BoltRuntimeSettings.instance.photonAppId;

        // A successful name server connection leads to OnRegionListReceived, which starts the
        // region pings.
        ConnectToNameServer();
        initialized = true;
    }

    private void Update()
    {
        if (!initialized) return;

        timer += Time.deltaTime;

        // Service dispatches incoming messages and callbacks. Because the timer resets to 0 and
        // discards any overshoot, at 60 fps (about 0.0167 s per frame) this runs roughly every
        // sixth or seventh frame.
        if (timer >= 0.1f)
        {
            loadBalancingClient.Service();
            timer = 0;
        }

        if (updateOnlinePlayerCount)
        {
            // Only a running client or single-player session refreshes the count; the host never
            // enters this branch.
            if (InitBolt.Running)
                if (BoltNetwork.IsClient || BoltNetwork.IsSinglePlayer)
                {
                    playerCountUpdateTimer += Time.deltaTime;
                    // With the default interval of 5, the label is refreshed once every 5 s while
                    // the ONLINE menu is shown.
                    if (playerCountUpdateTimer >= playerCountUpdateInterval)
                    {
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
                            Debug.Log("Updating online player count");
                        
                        playerCount.text = loadBalancingClient.PlayersInRoomsCount.ToString();
                        
                        playerCountUpdateTimer = 0;
                    }
                }
        }
    }

    private void OnDestroy()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("~Network_RegionManager()");
        
        // MenuNavigation.OnToggleMenu and IngameNetworkMenu.OnMenuStateChanged are static events,
        // so without these removals they would keep calling into this destroyed component.
        loadBalancingClient.RemoveCallbackTarget(this);
        OnPingResults -= RegionPingResult;
        MenuNavigation.OnToggleMenu -= MenuToggled;
        IngameNetworkMenu.OnMenuStateChanged -= MenuStateChanged;
    }

    public void ConnectToNameServer()
    {
        // ConnectToNameServer returns false when the connection can't be started; that case is
        // only logged, and there is no retry.
        if (loadBalancingClient.ConnectToNameServer())
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
                Debug.Log("Connecting to photon cloud");
            return;
        }
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("Failed connecting to photon cloud");
    }
        
    public void PrintRegions()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("Trying to print regions");
            Debug.Log("Client state: " + loadBalancingClient.State);
        }
    }

    /// <summary>
    /// Example: client in "eu", newRegion "us": reconnectRegion becomes "us", reConnect is set and
    /// Disconnect runs; OnDisconnected then calls ConnectToRegionMaster("us"). If the client is
    /// already in newRegion, only the region field is updated.
    /// </summary>
    public void ConnectToNewRegion(string newRegion)
    {
        region = newRegion;
        if (loadBalancingClient.CloudRegion == region) return;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log($"LoadBalancingClient.Reconnect();");

        reconnectRegion = region;
        reConnect = true;
        loadBalancingClient.Disconnect();
        return;
    }

    // --------------------- IConnectionCallbacks
    public void OnConnected()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            Debug.Log("Connected to photon cloud");
    }

    /// <summary>
    /// Shows the new region's count at once and restarts the periodic timer, so the next refresh
    /// comes a full interval later.
    /// </summary>
    public void OnConnectedToMaster()
    {
        playerCount.text = loadBalancingClient.PlayersInRoomsCount.ToString();
        playerCountUpdateTimer = 0.0f;
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("Connected to master server: " + loadBalancingClient.CloudRegion);
            
            Debug.Log("Session count: " + loadBalancingClient.RoomsCount);
            Debug.Log("Players in rooms(playing): " + loadBalancingClient.PlayersInRoomsCount);
            Debug.Log("Players looking for session: " + loadBalancingClient.PlayersOnMasterCount);
        }

        // The detailed counts go to the debug label only when debug features are on.
        if (Debug_FeatureSelect.DebugFeaturesEnabled)
            debug_PlayersOnline.text = "Session count: " + loadBalancingClient.RoomsCount + ", Players in rooms(playing): " + loadBalancingClient.PlayersInRoomsCount + ", Players looking for session: " + loadBalancingClient.PlayersOnMasterCount;
    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("Custom Authentication failed: " + debugMessage);
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("Custom Authentication response");
    }

    public void OnDisconnected(DisconnectCause cause)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("RegionManager -> Disconnected");
        
        // The flag is cleared after the reconnect call, so any later disconnect that
        // ConnectToNewRegion did not start does not reconnect.
        if (reConnect)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
                Debug.Log("ReconnectRegion: " + reconnectRegion);
            loadBalancingClient.ConnectToRegionMaster(reconnectRegion);
            reConnect = false;
        }
    }

    public void OnRegionListReceived(RegionHandler regionHandler)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("<color=magenta>Region list received</color>");
        
        loadBalancingClient.RegionHandler.PingMinimumOfRegions(OnPingResults, "");
    }

    private void RegionPingResult(RegionHandler regionHandler)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
            Debug.Log("Region Ping Results: " + regionHandler.BestRegion);
        // The stored list is replaced by the enabled regions from the latest ping, not merged with
        // the previous one.
        regions = regionHandler.EnabledRegions;
        foreach (Region r in regionHandler.EnabledRegions)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
                Debug.Log($"{r.Code}, {r.Ping}");
        }
        OnRegionPingUpdated?.Invoke(regionHandler);
    }

    /// <summary>
    /// Connects directly without the disconnect step, and records the code even when it equals the
    /// current region.
    /// </summary>
    public void ConnectToRegionMaster(string regionCode)
    {
        region = regionCode;
        loadBalancingClient.ConnectToRegionMaster(regionCode);
    }

    /// <summary>
    /// Acts only when the menu closes, the client is connected and a region has been requested
    /// before. The target is the region InitBolt.bestRegion names, not the one last passed in.
    /// </summary>
    private void MenuToggled(bool active)
    {
        if (!active)
        {
            if (loadBalancingClient.IsConnected && region != "")
            {
                region = BoltRegions.GetRegionCode(InitBolt.bestRegion);
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
                    Debug.Log(loadBalancingClient.CloudRegion + " vs " + region);
                // Example: connected to "eu" with bestRegion mapping to "eu": the method returns
                // without reconnecting. If bestRegion maps to "us", ConnectToNewRegion performs
                // the switch.
                if (loadBalancingClient.CloudRegion == region)
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT)) 
                        Debug.Log("Region did not change. No need to reconnect.");
                    return;
                }

                if (loadBalancingClient.IsConnected)
                    ConnectToNewRegion(BoltRegions.GetRegionCode(InitBolt.bestRegion));
            }
        }
    }

    private void MenuStateChanged(IngameNetworkMenu.MenuState menuState)
    {
        // States without a case leave updateOnlinePlayerCount unchanged.
        switch (menuState)
        {
            case IngameNetworkMenu.MenuState.NONE:
            case IngameNetworkMenu.MenuState.EMPTY:
            case IngameNetworkMenu.MenuState.LOCAL:
                updateOnlinePlayerCount = false;
                break;
            case IngameNetworkMenu.MenuState.ONLINE:
                // Refreshes at once so the label doesn't stay stale for a whole interval after the
                // menu opens.
                playerCount.text = loadBalancingClient.PlayersInRoomsCount.ToString();
                updateOnlinePlayerCount = true;
                break;
        }
    }
}
