// Stand-in for Bolt: the running mode, the start and shutdown callbacks, the per-frame event dispatch and the entities of this machine.
using System;
using System.Collections.Generic;
using System.Reflection;
using Bolt;
using Bolt.LagCompensation;
using Bolt.Matchmaking;
using BoltInternal;
using UdpKit;
using UnityEngine;

public enum BoltNetworkModes
{
    None,
    Host,
    Client
}

[AttributeUsage(AttributeTargets.Class)]
public class BoltGlobalBehaviourAttribute : Attribute
{
    public BoltGlobalBehaviourAttribute(BoltNetworkModes mode)
    {
        Mode = mode;
    }

    public BoltNetworkModes Mode { get; }
}

public static class BoltNetwork
{
    private static BoltNetworkModes mode;
    private static bool singlePlayer;
    private static ulong lastNetworkId;
    private static GameObject globalBehaviours;
    private static readonly List<Action> pending = new List<Action>();
    private static readonly Dictionary<PrefabId, GameObject> prefabs = new Dictionary<PrefabId, GameObject>();
    internal static readonly List<BoltEntity> entities = new List<BoltEntity>();

    static BoltNetwork()
    {
        EngineLoop.BeforeUpdate += Update;
        EngineLoop.FixedStep += FixedStep;
        EngineLoop.Resetting += Clear;
    }

    public static bool IsRunning
    {
        get { return mode != BoltNetworkModes.None; }
    }

    public static bool IsServer
    {
        get { return mode == BoltNetworkModes.Host; }
    }

    public static bool IsClient
    {
        get { return mode == BoltNetworkModes.Client; }
    }

    public static bool IsSinglePlayer
    {
        get { return singlePlayer; }
    }

    /// <summary>No other machine is ever reached here.</summary>
    public static bool IsConnected
    {
        get { return false; }
    }

    public static BoltConnection Server
    {
        // Always null here. On a client, Bolt gives the connection to the server.
        get { return null; }
    }

    public static int ServerFrame { get; private set; }

    public static float ServerTime
    {
        get { return ServerFrame * Time.fixedDeltaTime; }
    }

    public static Map<Guid, UdpSession> SessionList { get; } = new Map<Guid, UdpSession>();

    /// <summary>The host registers the prefab a PrefabId stands for, as Bolt's prefab database did.</summary>
    public static void RegisterPrefab(PrefabId prefabId, GameObject prefab)
    {
        prefabs[prefabId] = prefab;
    }

    /// <summary>Tokens are handed over by reference here, so there is nothing to register.</summary>
    public static void RegisterTokenClass<T>() where T : IProtocolToken
    {
    }

    /// <summary>
    /// Does nothing, because no connection request ever arrives here. Bolt accepts the pending
    /// connection from that endpoint.
    /// </summary>
    public static void Accept(UdpEndPoint endpoint)
    {
    }

    public static void Refuse(UdpEndPoint endpoint)
    {
    }

    public static void Refuse(UdpEndPoint endpoint, IProtocolToken token)
    {
    }

    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token)
    {
        return Instantiate(prefabs[prefabId], token, Vector3.zero, Quaternion.identity);
    }

    public static BoltEntity Instantiate(PrefabId prefabId, Vector3 position, Quaternion rotation)
    {
        return Instantiate(prefabs[prefabId], null, position, rotation);
    }

    public static BoltEntity Instantiate(PrefabId prefabId, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        return Instantiate(prefabs[prefabId], token, position, rotation);
    }

    public static BoltEntity Instantiate(GameObject prefab, IProtocolToken token, Vector3 position, Quaternion rotation)
    {
        GameObject instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
        return Attach(instance, token);
    }

    public static BoltEntity Attach(GameObject gameObject)
    {
        return Attach(gameObject, null);
    }

    private static BoltEntity Attach(GameObject gameObject, IProtocolToken token)
    {
        BoltEntity entity = gameObject.GetComponent<BoltEntity>();
        entity.IsAttached = true;
        entity.IsOwner = true;
        entity.NetworkId = new NetworkId(++lastNetworkId);
        entity.AttachToken = token;
        entities.Add(entity);
        foreach (EntityBehaviour behaviour in entity.Behaviours())
        {
            behaviour.Attached();
        }
        return entity;
    }

    public static void Destroy(GameObject gameObject)
    {
        BoltEntity entity = gameObject.GetComponent<BoltEntity>();
        if (entity != null && entity.IsAttached)
        {
            foreach (EntityBehaviour behaviour in entity.Behaviours())
            {
                behaviour.Detached();
            }
            entity.IsAttached = false;
            entities.Remove(entity);
        }
        UnityEngine.Object.Destroy(gameObject);
    }

    public static BoltEntity FindEntity(NetworkId id)
    {
        return entities.Find(entity => entity != null && entity.NetworkId == id);
    }

    /// <summary>No hitbox history is kept: every frame's overlap finds the hitboxes where they are now.</summary>
    public static BoltPhysicsHits OverlapSphereAll(Vector3 origin, float radius)
    {
        return BoltPhysicsHits.Overlap(origin, radius);
    }

    public static BoltPhysicsHits OverlapSphereAll(Vector3 origin, float radius, int frame)
    {
        return BoltPhysicsHits.Overlap(origin, radius);
    }

    /// <summary>Without a hitbox history a body is where it is now.</summary>
    public static Vector3 PositionAtFrame(BoltHitboxBody hitbox, int frame)
    {
        return hitbox.transform.position;
    }

    internal static void Start(BoltNetworkModes newMode, bool newSinglePlayer)
    {
        mode = newMode;
        singlePlayer = newSinglePlayer;
        ServerFrame = 0;
        pending.Add(RaiseStart);
    }

    private static void RaiseStart()
    {
        if (!IsRunning)
        {
            return;
        }
        CreateGlobalBehaviours();
        GlobalEventListenerBase.Raise(listener => listener.BoltStartBegin());
        GlobalEventListenerBase.Raise(listener => listener.BoltStartDone());
    }

    /// <summary>Adds the [BoltGlobalBehaviour] classes of the running mode, as Bolt does on start.</summary>
    private static void CreateGlobalBehaviours()
    {
        globalBehaviours = new GameObject("BoltBehaviours");
        UnityEngine.Object.DontDestroyOnLoad(globalBehaviours);
        string stubs = typeof(BoltNetwork).Assembly.GetName().Name;
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (!Array.Exists(assembly.GetReferencedAssemblies(), name => name.Name == stubs))
            {
                continue;
            }
            foreach (Type type in assembly.GetTypes())
            {
                BoltGlobalBehaviourAttribute attribute = type.GetCustomAttribute<BoltGlobalBehaviourAttribute>();
                if (attribute != null && attribute.Mode == mode && typeof(Component).IsAssignableFrom(type))
                {
                    globalBehaviours.AddComponent(type);
                }
            }
        }
    }

    /// <summary>
    /// Both BoltShutdownBegin callbacks run now while the flags still show the old mode; then the
    /// flags clear, and the registered done-callbacks run in the next frame.
    /// </summary>
    internal static void Shutdown()
    {
        if (!IsRunning)
        {
            return;
        }
        List<Action> doneCallbacks = new List<Action>();
        AddCallback register = doneCallbacks.Add;
        GlobalEventListenerBase.Raise(listener => listener.BoltShutdownBegin(register));
        GlobalEventListenerBase.Raise(listener => listener.BoltShutdownBegin(register, UdpConnectionDisconnectReason.Disconnected));
        foreach (BoltEntity entity in entities.ToArray())
        {
            if (entity != null)
            {
                Destroy(entity.gameObject);
            }
        }
        mode = BoltNetworkModes.None;
        singlePlayer = false;
        Bolt.Event.queue.Clear();
        pending.Clear();
        if (globalBehaviours != null)
        {
            UnityEngine.Object.Destroy(globalBehaviours);
        }
        pending.Add(() =>
        {
            foreach (Action callback in doneCallbacks)
            {
                callback();
            }
        });
    }

    /// <summary>Session requests are answered in the next frame.</summary>
    internal static void Later(Action action)
    {
        pending.Add(action);
    }

    /// <summary>Runs what was requested and raises what was sent before this frame, in that order.</summary>
    private static void Update()
    {
        Action[] actions = pending.ToArray();
        pending.Clear();
        Bolt.Event[] events = Bolt.Event.queue.ToArray();
        Bolt.Event.queue.Clear();
        foreach (Action action in actions)
        {
            action();
        }
        Bolt.Event.Raise(events);
    }

    private static void FixedStep()
    {
        if (!IsRunning)
        {
            return;
        }
        ServerFrame++;
        foreach (BoltEntity entity in entities.ToArray())
        {
            if (entity != null && entity.IsAttached)
            {
                try
                {
                    entity.Simulate();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }

    private static void Clear()
    {
        mode = BoltNetworkModes.None;
        singlePlayer = false;
        ServerFrame = 0;
        lastNetworkId = 0;
        globalBehaviours = null;
        pending.Clear();
        prefabs.Clear();
        entities.Clear();
        Bolt.Event.queue.Clear();
        GlobalEventListenerBase.listeners.Clear();
        BoltMatchmaking.Clear();
    }
}
