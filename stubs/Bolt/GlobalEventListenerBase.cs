// Stand-in for Bolt: the base of the game's global listeners, registered while enabled, with the Bolt callbacks the scripts override.
using System;
using System.Collections.Generic;
using Bolt;
using UdpKit;
using UnityEngine;

namespace BoltInternal
{
    public abstract class GlobalEventListenerBase : MonoBehaviour
    {
        internal static readonly List<GlobalEventListenerBase> listeners = new List<GlobalEventListenerBase>();

        protected void OnEnable()
        {
            listeners.Add(this);
        }

        protected void OnDisable()
        {
            listeners.Remove(this);
        }

        public virtual bool PersistBetweenStartupAndShutdown()
        {
            return false;
        }

        public virtual void BoltStartBegin() { }
        public virtual void BoltStartDone() { }
        public virtual void BoltStartFailed() { }
        public virtual void BoltShutdownBegin(AddCallback registerDoneCallback) { }
        public virtual void BoltShutdownBegin(AddCallback registerDoneCallback, UdpConnectionDisconnectReason disconnectReason) { }
        public virtual void Connected(BoltConnection connection) { }
        public virtual void Disconnected(BoltConnection connection) { }
        public virtual void ConnectRequest(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectAttempt(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectFailed(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void ConnectRefused(UdpEndPoint endpoint, IProtocolToken token) { }
        public virtual void SessionListUpdated(Map<Guid, UdpSession> sessionList) { }
        public virtual void SessionConnected(UdpSession session, IProtocolToken token) { }
        public virtual void SessionConnectFailed(UdpSession session, IProtocolToken token) { }
        public virtual void SessionCreated(UdpSession session) { }
        public virtual void SessionCreationFailed(UdpSession session) { }

        /// <summary>
        /// Calls the callback on every listener enabled now; one that throws is logged and the rest still run.
        /// </summary>
        internal static void Raise(Action<GlobalEventListenerBase> callback)
        {
            foreach (GlobalEventListenerBase listener in listeners.ToArray())
            {
                if (listener == null || !listeners.Contains(listener))
                {
                    continue;
                }
                try
                {
                    callback(listener);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
