// Stand-in for Photon (Bolt's Photon platform and Photon Realtime): room properties keep what is set; the load-balancing client connects nowhere.
using System;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UdpKit.platform.photon;

namespace UdpKit
{
    public abstract class UdpPlatform
    {
    }
}

namespace ExitGames.Client.Photon
{
    /// <summary>A dictionary whose indexer gives null for a key it does not hold.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }
}

namespace UdpKit.platform.photon
{
    public class PhotonRegion
    {
        public string Code { get; private set; }

        public static PhotonRegion GetRegion(string code)
        {
            return new PhotonRegion { Code = code };
        }
    }

    public class PhotonSession : UdpSession
    {
        public System.Collections.Hashtable Properties { get; } = new System.Collections.Hashtable();
        public bool IsOpen { get; internal set; }
        public bool IsVisible { get; internal set; }
    }
}

namespace Bolt.Photon
{
    public class PhotonPlatformConfig
    {
        public string AppId;
        public PhotonRegion Region;
        public bool UsePunchThrough;
        public int RoomUpdateRate;
        public int RoomCreateTimeout;
        public int RoomJoinTimeout;
    }

    public class PhotonPlatform : UdpPlatform
    {
        private readonly PhotonPlatformConfig config;

        /// <summary>
        /// The config is only stored and never read in this stub, which connects nowhere; Bolt's
        /// Photon platform uses it to reach the Photon Cloud with that app id and region.
        /// </summary>
        public PhotonPlatform(PhotonPlatformConfig config)
        {
            this.config = config;
        }
    }

    public class PhotonRoomProperties : IProtocolToken
    {
        public ExitGames.Client.Photon.Hashtable CustomRoomProperties { get; } = new ExitGames.Client.Photon.Hashtable();
        public bool IsOpen { get; set; }
        public bool IsVisible { get; set; }

        public object this[string key]
        {
            get { return CustomRoomProperties[key]; }
            set { CustomRoomProperties[key] = value; }
        }

        /// <summary>False, and nothing changed, when the key is already there.</summary>
        public bool AddRoomProperty(string key, object value, bool showInLobby = false)
        {
            if (CustomRoomProperties.ContainsKey(key))
            {
                return false;
            }
            CustomRoomProperties[key] = value;
            return true;
        }

        public void Write(UdpPacket packet)
        {
            packet.WriteBool(IsOpen);
            packet.WriteBool(IsVisible);
        }

        public void Read(UdpPacket packet)
        {
            IsOpen = packet.ReadBool();
            IsVisible = packet.ReadBool();
        }
    }
}

namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        None
    }

    public enum ClientState
    {
        PeerCreated
    }

    public class Region
    {
        public string Code { get; set; }
        public int Ping { get; set; }
    }

    public class RegionHandler
    {
        public Region BestRegion { get; private set; }
        public List<Region> EnabledRegions { get; private set; } = new List<Region>();

        /// <summary>No region answers a ping here, so no result is ever reported.</summary>
        public bool PingMinimumOfRegions(Action<RegionHandler> onCompleteCallback, string previousSummary)
        {
            return false;
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnRegionListReceived(RegionHandler regionHandler);
        void OnCustomAuthenticationResponse(Dictionary<string, object> data);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    /// <summary>Reaches no server: connecting fails at once and no callback is ever raised.</summary>
    public class LoadBalancingClient
    {
        private readonly List<IConnectionCallbacks> callbackTargets = new List<IConnectionCallbacks>();

        public string AppId { get; set; }
        public string CloudRegion { get; private set; }
        public bool IsConnected { get; private set; }
        public ClientState State { get; private set; }
        public int RoomsCount { get; private set; }
        public int PlayersInRoomsCount { get; private set; }
        public int PlayersOnMasterCount { get; private set; }
        public RegionHandler RegionHandler { get; private set; } = new RegionHandler();

        public void AddCallbackTarget(IConnectionCallbacks target)
        {
            callbackTargets.Add(target);
        }

        public void RemoveCallbackTarget(IConnectionCallbacks target)
        {
            callbackTargets.Remove(target);
        }

        /// <summary>
        /// Returns false at once without any attempt; Photon Realtime's client starts connecting
        /// and returns true when the attempt has begun.
        /// </summary>
        public bool ConnectToNameServer()
        {
            return false;
        }

        public bool ConnectToRegionMaster(string region)
        {
            return false;
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// Empty in this stub; in Photon Realtime this call dispatches incoming messages and sends
        /// queued ones.
        /// </summary>
        public void Service()
        {
        }
    }
}
