// Stand-in for Bolt matchmaking: no session server exists here, so creating or joining a session fails in the next frame.
using System.Collections.Generic;
using BoltInternal;
using UdpKit;

namespace Bolt.Matchmaking
{
    public static class BoltMatchmaking
    {
        public static IDictionary<string, object> CurrentMetadata { get; } = new Dictionary<string, object>();

        public static UdpSession CurrentSession
        {
            // Always null here. Bolt returns the session this machine has created or joined while
            // one is active.
            get { return null; }
        }

        public static void CreateSession(string sessionId, IProtocolToken token)
        {
            UdpSession session = new UdpSession { HostName = sessionId };
            BoltNetwork.Later(() => GlobalEventListenerBase.Raise(listener => listener.SessionCreationFailed(session)));
        }

        public static void UpdateSession(IProtocolToken token)
        {
        }

        public static void JoinSession(string sessionId, IProtocolToken token)
        {
            ConnectFailed(null, token);
        }

        public static void JoinSession(UdpSession session, IProtocolToken token)
        {
            ConnectFailed(session, token);
        }

        public static void JoinRandomSession(UdpSessionFilter filter, IProtocolToken token)
        {
            ConnectFailed(null, token);
        }

        private static void ConnectFailed(UdpSession session, IProtocolToken token)
        {
            BoltNetwork.Later(() => GlobalEventListenerBase.Raise(listener => listener.SessionConnectFailed(session, token)));
        }

        internal static void Clear()
        {
            CurrentMetadata.Clear();
        }
    }
}
