// Stand-in for Bolt: global events are queued by Send and raised on the enabled listeners of this machine once per frame, by target.
using System.Collections.Generic;
using BoltInternal;

namespace Bolt
{
    public enum GlobalTargets
    {
        Everyone,
        Others,
        AllClients,
        OnlyServer,
        OnlySelf,
        OnlyClients,
        OnlyClientsAndHost,
        OnlyRaiseOnClientOnServer
    }

    public enum ReliabilityModes
    {
        Unreliable,
        ReliableOrdered
    }

    public abstract class Event
    {
        internal static readonly List<Event> queue = new List<Event>();

        private GlobalTargets targets;
        private bool toConnection;

        /// <summary>The sending connection; null, as every event raised here comes from this machine.</summary>
        public BoltConnection RaisedBy { get; }

        protected static T Prepare<T>(T evnt, GlobalTargets targets) where T : Event
        {
            evnt.targets = targets;
            return evnt;
        }

        protected static T Prepare<T>(T evnt, BoltConnection connection) where T : Event
        {
            evnt.toConnection = true;
            return evnt;
        }

        /// <summary>Queues the event; it is raised in the next frame, never inside Send.</summary>
        public void Send()
        {
            if (BoltNetwork.IsRunning)
            {
                queue.Add(this);
            }
        }

        /// <summary>Calls the listener's OnEvent for this event's own type.</summary>
        protected abstract void Raise(GlobalEventListenerBase listener);

        /// <summary>
        /// Whether this machine raises the event. Nothing else is connected here, so an event for a
        /// connection or only for the other side is not raised at all.
        /// </summary>
        internal bool RaisedLocally()
        {
            if (toConnection)
            {
                return false;
            }
            switch (targets)
            {
                case GlobalTargets.Everyone:
                case GlobalTargets.OnlySelf:
                case GlobalTargets.OnlyClientsAndHost:
                    return true;
                case GlobalTargets.OnlyServer:
                    return BoltNetwork.IsServer;
                case GlobalTargets.AllClients:
                case GlobalTargets.OnlyClients:
                    return BoltNetwork.IsClient;
                default:
                    return false;
            }
        }

        internal static void Raise(Event[] events)
        {
            foreach (Event evnt in events)
            {
                if (BoltNetwork.IsRunning && evnt.RaisedLocally())
                {
                    GlobalEventListenerBase.Raise(evnt.Raise);
                }
            }
        }
    }
}
