// Stands for the code Bolt generated from the game's network asset: the global events.
using System;
using Bolt;
using BoltInternal;
using UnityEngine;

/// <summary>
/// Carries one int Index. Create gives Prepare a new instance together with a GlobalTargets
/// destination and returns it; its properties keep their defaults until the caller assigns them.
/// </summary>
public class AliveTileSpawnEvent : Bolt.Event
{
    public int Index { get; set; }

    public static AliveTileSpawnEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new AliveTileSpawnEvent(), targets);
    }

    /// <summary>
    /// Hands the event on only when the listener is a GlobalEventListener; for any other listener
    /// type the null-conditional call does nothing. The OnEvent overload is chosen from this
    /// class's static type, so each event class reaches its own handler.
    /// </summary>
    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Declares no properties, so receiving the event is the entire message.
/// </summary>
public class AllReadyEvent : Bolt.Event
{
    public static AllReadyEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new AllReadyEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries two positions, a string PoolName that stays null unless assigned, and ints for player,
/// frame and weapon, none of which are range-checked here, plus a flag for damaging the attacker.
/// </summary>
public class AoERequestEvent : Bolt.Event
{
    public Vector3 Position { get; set; }
    public Vector3 OriginPosition { get; set; }
    public string PoolName { get; set; }
    public int PlayerID { get; set; }
    public int Frame { get; set; }
    public int WeaponID { get; set; }
    public bool DealDamageToAttacker { get; set; }

    public static AoERequestEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new AoERequestEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Pairs a Bolt NetworkId with an int player number.
/// </summary>
public class BHGSpawnedEvent : Bolt.Event
{
    public NetworkId NetworkID { get; set; }
    public int Player { get; set; }

    public static BHGSpawnedEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new BHGSpawnedEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Create takes a single BoltConnection instead of GlobalTargets, and no GlobalTargets overload
/// exists, so this event is addressed to one connection at a time.
/// </summary>
public class BackupChosenEvent : Bolt.Event
{
    public static BackupChosenEvent Create(BoltConnection connection)
    {
        return Prepare(new BackupChosenEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Besides a host string and a connection count it carries an IProtocolToken, whose own class
/// decides what is serialized; the token is null unless assigned. Create takes only the targets.
/// </summary>
public class BackupHostUpdatedEvent : Bolt.Event
{
    public string Host { get; set; }
    public int ConnectionCount { get; set; }
    public IProtocolToken ClientConnectedToken { get; set; }

    public static BackupHostUpdatedEvent Create(GlobalTargets targets)
    {
        return Prepare(new BackupHostUpdatedEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// ID is a Vector3 rather than an integer, as in many hazard events below, so the key is a vector
/// value; ScaleMultiplier is a plain float with no limits here.
/// </summary>
public class BioShotUpdateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public float ScaleMultiplier { get; set; }

    public static BioShotUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new BioShotUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries only the Vector3 key.
/// </summary>
public class BioShotDestroyedEvent : Bolt.Event
{
    public Vector3 ID { get; set; }

    public static BioShotDestroyedEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new BioShotDestroyedEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection and carries an int CurrentTheme.
/// </summary>
public class ClientConnectedButWaiting : Bolt.Event
{
    public int CurrentTheme { get; set; }

    public static ClientConnectedButWaiting Create(BoltConnection connection)
    {
        return Prepare(new ClientConnectedButWaiting(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Declares no Create method, so nothing in this class pairs an instance with a destination; it
/// still raises its own OnEvent overload like the rest.
/// </summary>
public class ClientConnectedEvent : Bolt.Event
{
    public Guid ID { get; set; }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection with no data.
/// </summary>
public class ClientConnectionInitializedEvent : Bolt.Event
{
    public static ClientConnectionInitializedEvent Create(BoltConnection connection)
    {
        return Prepare(new ClientConnectionInitializedEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection with no data, like the event above but a distinct type with its own
/// handler overload.
/// </summary>
public class ClientConnectionQueuedEvent : Bolt.Event
{
    public static ClientConnectionQueuedEvent Create(BoltConnection connection)
    {
        return Prepare(new ClientConnectionQueuedEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries a Guid ID and is created for GlobalTargets, unlike the connection-only events around it.
/// </summary>
public class ClientDisconnectedEvent : Bolt.Event
{
    public Guid ID { get; set; }

    public static ClientDisconnectedEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ClientDisconnectedEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// No data; Create takes GlobalTargets.
/// </summary>
public class ClientLoadedTheme : Bolt.Event
{
    public static ClientLoadedTheme Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ClientLoadedTheme(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// No data; Create takes only the targets.
/// </summary>
public class ClientRecievedAndTankInitialized : Bolt.Event
{
    public static ClientRecievedAndTankInitialized Create(GlobalTargets targets)
    {
        return Prepare(new ClientRecievedAndTankInitialized(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection with no data.
/// </summary>
public class ClientStopWaitingToJoin : Bolt.Event
{
    public static ClientStopWaitingToJoin Create(BoltConnection connection)
    {
        return Prepare(new ClientStopWaitingToJoin(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Two Create overloads, one for a single BoltConnection and one for GlobalTargets; both produce
/// the same type with an int player and a string key that is null until set.
/// </summary>
public class ColorAssignEvent : Bolt.Event
{
    public int Player { get; set; }
    public string Key { get; set; }

    public static ColorAssignEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new ColorAssignEvent(), connection);
    }

    public static ColorAssignEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ColorAssignEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Direction and CurrentColorKey are passed through unchecked; any range or sign meaning for
/// Direction lies with the sender and receiver.
/// </summary>
public class ColorChangeEvent : Bolt.Event
{
    public int Player { get; set; }
    public int Direction { get; set; }
    public string CurrentColorKey { get; set; }

    public static ColorChangeEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ColorChangeEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player with a bool Active flag.
/// </summary>
public class ConveyorUpdateEvent : Bolt.Event
{
    public int Player { get; set; }
    public bool Active { get; set; }

    public static ConveyorUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ConveyorUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries only a Vector3 key.
/// </summary>
public class CrusherAnticipateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }

    public static CrusherAnticipateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new CrusherAnticipateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// DistanceTravelled is an IProtocolToken rather than a number, so its content depends on the token
/// class used, alongside a Vector3 key and an int ObjectCount.
/// </summary>
public class CurveFollowerUpdateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public IProtocolToken DistanceTravelled { get; set; }
    public int ObjectCount { get; set; }

    public static CurveFollowerUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new CurveFollowerUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Player plus NetworkId; the next two events share this exact shape but are separate types, so
/// each reaches a different OnEvent overload.
/// </summary>
public class DeactivateControlledMissileEvent : Bolt.Event
{
    public int Player { get; set; }
    public NetworkId ID { get; set; }

    public static DeactivateControlledMissileEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new DeactivateControlledMissileEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Same fields as DeactivateControlledMissileEvent, kept as its own type for its own handler.
/// </summary>
public class DestroyControlledMissileEvent : Bolt.Event
{
    public int Player { get; set; }
    public NetworkId ID { get; set; }

    public static DestroyControlledMissileEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new DestroyControlledMissileEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Same fields again, a third distinct type.
/// </summary>
public class DestroyedControlledMissileOnClientEvent : Bolt.Event
{
    public int Player { get; set; }
    public NetworkId ID { get; set; }

    public static DestroyedControlledMissileOnClientEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new DestroyedControlledMissileOnClientEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries only an int ID.
/// </summary>
public class DeathboxLaunchEvent : Bolt.Event
{
    public int ID { get; set; }

    public static DeathboxLaunchEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new DeathboxLaunchEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// A theme, a string path, a preload theme and two int seeds; the seeds are carried as given, with
/// no derivation here.
/// </summary>
public class DebugLoadLevel : Bolt.Event
{
    public int Theme { get; set; }
    public string Path { get; set; }
    public int PreloadTheme { get; set; }
    public int PowerupSeed { get; set; }
    public int EntitySeed { get; set; }

    public static DebugLoadLevel Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new DebugLoadLevel(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Vector3 key only; paired with ElectricConnectionStopEvent below, which has the same shape.
/// </summary>
public class ElectricConnectionStartEvent : Bolt.Event
{
    public Vector3 ID { get; set; }

    public static ElectricConnectionStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ElectricConnectionStartEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Same shape as the start event, distinct type.
/// </summary>
public class ElectricConnectionStopEvent : Bolt.Event
{
    public Vector3 ID { get; set; }

    public static ElectricConnectionStopEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ElectricConnectionStopEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Vector3 key plus an int Index.
/// </summary>
public class ElectricRingStartEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public int Index { get; set; }

    public static ElectricRingStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ElectricRingStartEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Same fields as ElectricRingStartEvent.
/// </summary>
public class ElectricRingStopEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public int Index { get; set; }

    public static ElectricRingStopEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ElectricRingStopEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Adds a float distance, an int ServerFrame and an IProtocolToken ActiveSegments to the key and
/// index; the token is null unless assigned.
/// </summary>
public class ElectricRingUpdateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public int Index { get; set; }
    public float DistanceTraveled { get; set; }
    public int ServerFrame { get; set; }
    public IProtocolToken ActiveSegments { get; set; }

    public static ElectricRingUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ElectricRingUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player and an int ChatOptionIndex, the same shape as QuickChatEvent but a different type.
/// </summary>
public class EmoChatEvent : Bolt.Event
{
    public int PlayerID { get; set; }
    public int ChatOptionIndex { get; set; }

    public static EmoChatEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new EmoChatEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Two Create overloads, one connection or GlobalTargets, carrying a float StartDelay and an int
/// RandomNumber.
/// </summary>
public class EntityInitEvent : Bolt.Event
{
    public float StartDelay { get; set; }
    public int RandomNumber { get; set; }

    public static EntityInitEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new EntityInitEvent(), connection);
    }

    public static EntityInitEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new EntityInitEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Has neither properties nor a Create method; only Raise is defined.
/// </summary>
public class EntityRepeatInitEvent : Bolt.Event
{
    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Holds four fixed player slots, each a Guid and an int score, next to an int ExistingCount; no
/// array is used, so the slot count is set by the declared fields.
/// </summary>
public class ExistingHostMigrationInfoEvent : Bolt.Event
{
    public int ExistingCount { get; set; }
    public Guid P1ID { get; set; }
    public Guid P2ID { get; set; }
    public Guid P3ID { get; set; }
    public Guid P4ID { get; set; }
    public int P1Score { get; set; }
    public int P2Score { get; set; }
    public int P3Score { get; set; }
    public int P4Score { get; set; }

    /// <summary>
    /// Single-connection overload; the GlobalTargets overload below builds the same type.
    /// </summary>
    public static ExistingHostMigrationInfoEvent Create(BoltConnection connection)
    {
        return Prepare(new ExistingHostMigrationInfoEvent(), connection);
    }

    public static ExistingHostMigrationInfoEvent Create(GlobalTargets targets)
    {
        return Prepare(new ExistingHostMigrationInfoEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries one Vector3 SpawnPoint.
/// </summary>
public class FallingHazardSpawnEvent : Bolt.Event
{
    public Vector3 SpawnPoint { get; set; }

    public static FallingHazardSpawnEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new FallingHazardSpawnEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// EnumState travels as an int, so turning it back into an enum value is the receiver's job; Timer
/// is a plain float.
/// </summary>
public class FloorSpikeUpdateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public float Timer { get; set; }
    public int EnumState { get; set; }

    public static FloorSpikeUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new FloorSpikeUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Vector3 key plus an IProtocolToken whose class decides its content.
/// </summary>
public class FloorSpikeActivateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public IProtocolToken Token { get; set; }

    public static FloorSpikeActivateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new FloorSpikeActivateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries only a Vector3 key.
/// </summary>
public class HazardSpawnerInstantiateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }

    public static HazardSpawnerInstantiateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new HazardSpawnerInstantiateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Three separate tokens and an int ObjectCount next to the key; each token is null unless
/// assigned.
/// </summary>
public class HazardSpawnerUpdateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public IProtocolToken BoolToken { get; set; }
    public IProtocolToken Vector2Token { get; set; }
    public IProtocolToken Vector3Token { get; set; }
    public int ObjectCount { get; set; }

    public static HazardSpawnerUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new HazardSpawnerUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player and a Quaternion rotation, which stays all-zero rather than identity until set.
/// Create takes only the targets.
/// </summary>
public class HyperBeamActivationEvent : Bolt.Event
{
    public int Player { get; set; }
    public Quaternion Rotation { get; set; }

    public static HyperBeamActivationEvent Create(GlobalTargets targets)
    {
        return Prepare(new HyperBeamActivationEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection; its two int properties are named in lower case, unlike the rest
/// here.
/// </summary>
public class InitializeLevelManagerEvent : Bolt.Event
{
    public int currentTheme { get; set; }
    public int nextTheme { get; set; }

    public static InitializeLevelManagerEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new InitializeLevelManagerEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Four fixed int slots, one per player; Create has a connection and a GlobalTargets overload.
/// </summary>
public class InitializeScoreEvent : Bolt.Event
{
    public int P1 { get; set; }
    public int P2 { get; set; }
    public int P3 { get; set; }
    public int P4 { get; set; }

    public static InitializeScoreEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new InitializeScoreEvent(), connection);
    }

    public static InitializeScoreEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new InitializeScoreEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player and an int weapon id, passed through unchecked.
/// </summary>
public class InstallNewWeaponEvent : Bolt.Event
{
    public int PlayerID { get; set; }
    public int WeaponID { get; set; }

    public static InstallNewWeaponEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new InstallNewWeaponEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int Owner and a Vector3 Position; Create takes only the targets.
/// </summary>
public class IonCannonActivationEvent : Bolt.Event
{
    public int Owner { get; set; }
    public Vector3 Position { get; set; }

    public static IonCannonActivationEvent Create(GlobalTargets targets)
    {
        return Prepare(new IonCannonActivationEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Shooting player, killed player and weapon id as three ints.
/// </summary>
public class KillStatsEvent : Bolt.Event
{
    public int PlayerShooting { get; set; }
    public int PlayerKilled { get; set; }
    public int WeaponID { get; set; }

    public static KillStatsEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new KillStatsEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// A string LevelName, a PlayGameMode flag, an int GameMode and two int seeds.
/// </summary>
public class LoadLevelEvent : Bolt.Event
{
    public string LevelName { get; set; }
    public bool PlayGameMode { get; set; }
    public int GameMode { get; set; }
    public int PowerupSeed { get; set; }
    public int EntitySeed { get; set; }

    public static LoadLevelEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new LoadLevelEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries one int Winner.
/// </summary>
public class LoadLobbyEvent : Bolt.Event
{
    public int Winner { get; set; }

    public static LoadLobbyEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new LoadLobbyEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries one int Theme.
/// </summary>
public class LoadThemeEvent : Bolt.Event
{
    public int Theme { get; set; }

    public static LoadThemeEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new LoadThemeEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// No data; Create takes GlobalTargets.
/// </summary>
public class LoadedLevelEvent : Bolt.Event
{
    public static LoadedLevelEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new LoadedLevelEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player and a free-text string Message that stays null until set; Create takes only the
/// targets.
/// </summary>
public class ManualChatEvent : Bolt.Event
{
    public int PlayerID { get; set; }
    public string Message { get; set; }

    public static ManualChatEvent Create(GlobalTargets targets)
    {
        return Prepare(new ManualChatEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player and a bool Toggle.
/// </summary>
public class ManualChatTypingToggle : Bolt.Event
{
    public int Player { get; set; }
    public bool Toggle { get; set; }

    public static ManualChatTypingToggle Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ManualChatTypingToggle(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Two ints, MaxPoints and MaxHealth; Create has a connection and a GlobalTargets overload.
/// </summary>
public class MenuUpdateEvent : Bolt.Event
{
    public int MaxPoints { get; set; }
    public int MaxHealth { get; set; }

    public static MenuUpdateEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new MenuUpdateEvent(), connection);
    }

    public static MenuUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new MenuUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Vector3 key plus an int Seed.
/// </summary>
public class MeteorControllerAnticipateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public int Seed { get; set; }

    public static MeteorControllerAnticipateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new MeteorControllerAnticipateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries only a Vector3 key.
/// </summary>
public class MeteorControllerSpawnEvent : Bolt.Event
{
    public Vector3 ID { get; set; }

    public static MeteorControllerSpawnEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new MeteorControllerSpawnEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Vector3 key plus a float LerpValue, not clamped here.
/// </summary>
public class MovingSawbladeUpdateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public float LerpValue { get; set; }

    public static MovingSawbladeUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new MovingSawbladeUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection, with an IProtocolToken and an int Index.
/// </summary>
public class OrbitalStrikeInitEvent : Bolt.Event
{
    public IProtocolToken Token { get; set; }
    public int Index { get; set; }

    public static OrbitalStrikeInitEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new OrbitalStrikeInitEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Four fixed float slots, one per player; Create takes only the targets.
/// </summary>
public class PingOverviewEvent : Bolt.Event
{
    public float PingPlayer1 { get; set; }
    public float PingPlayer2 { get; set; }
    public float PingPlayer3 { get; set; }
    public float PingPlayer4 { get; set; }

    public static PingOverviewEvent Create(GlobalTargets targets)
    {
        return Prepare(new PingOverviewEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection with a string Nickname that stays null until set.
/// </summary>
public class PlayerConnectEvent : Bolt.Event
{
    public string Nickname { get; set; }

    public static PlayerConnectEvent Create(BoltConnection connection)
    {
        return Prepare(new PlayerConnectEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Same shape as PlayerConnectEvent, a distinct type with its own handler.
/// </summary>
public class PlayerDisconnectEvent : Bolt.Event
{
    public string Nickname { get; set; }

    public static PlayerDisconnectEvent Create(BoltConnection connection)
    {
        return Prepare(new PlayerDisconnectEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int ID with an int Seed.
/// </summary>
public class PowerupPickupEvent : Bolt.Event
{
    public int ID { get; set; }
    public int Seed { get; set; }

    public static PowerupPickupEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new PowerupPickupEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// One int Theme; Create has a connection and a GlobalTargets overload.
/// </summary>
public class PreloadThemeEvent : Bolt.Event
{
    public int Theme { get; set; }

    public static PreloadThemeEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new PreloadThemeEvent(), connection);
    }

    public static PreloadThemeEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new PreloadThemeEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Two Create overloads that differ only by the reliability argument; both hand Prepare the targets
/// and return the same type.
/// </summary>
public class QuickChatEvent : Bolt.Event
{
    public int PlayerID { get; set; }
    public int ChatOptionIndex { get; set; }

    public static QuickChatEvent Create(GlobalTargets targets)
    {
        return Prepare(new QuickChatEvent(), targets);
    }

    public static QuickChatEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new QuickChatEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player, a bool Ready and an int EventTriggerSource; Create has a connection and a
/// GlobalTargets overload.
/// </summary>
public class ReadyUpEvent : Bolt.Event
{
    public int Player { get; set; }
    public bool Ready { get; set; }
    public int EventTriggerSource { get; set; }

    public static ReadyUpEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new ReadyUpEvent(), connection);
    }

    public static ReadyUpEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ReadyUpEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// No data; Create takes GlobalTargets.
/// </summary>
public class ResumeGameEvent : Bolt.Event
{
    public static ResumeGameEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ResumeGameEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Vector3 key plus an int Index.
/// </summary>
public class RollingHazardStartEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public int Index { get; set; }

    public static RollingHazardStartEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new RollingHazardStartEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Adds an int ObjectCount to the key and index.
/// </summary>
public class RollingHazardStopEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public int Index { get; set; }
    public int ObjectCount { get; set; }

    public static RollingHazardStopEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new RollingHazardStopEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Distance is an IProtocolToken, next to an int ServerFrame and an int ActiveObjectsCount.
/// </summary>
public class RollingHazardUpdateEvent : Bolt.Event
{
    public Vector3 ID { get; set; }
    public IProtocolToken Distance { get; set; }
    public int ServerFrame { get; set; }
    public int ActiveObjectsCount { get; set; }

    public static RollingHazardUpdateEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new RollingHazardUpdateEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// A NetworkId Owner and an int player; Create takes only the targets.
/// </summary>
public class SpawnedControlledMissileEvent : Bolt.Event
{
    public NetworkId Owner { get; set; }
    public int Player { get; set; }

    public static SpawnedControlledMissileEvent Create(GlobalTargets targets)
    {
        return Prepare(new SpawnedControlledMissileEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Same shape as SpawnedControlledMissileEvent, a distinct type.
/// </summary>
public class SpawnedIonCannonEvent : Bolt.Event
{
    public NetworkId Owner { get; set; }
    public int Player { get; set; }

    public static SpawnedIonCannonEvent Create(GlobalTargets targets)
    {
        return Prepare(new SpawnedIonCannonEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Three floats, SpawnTime, Delay and TimeStamp, plus an int player count.
/// </summary>
public class StartCountdownEvent : Bolt.Event
{
    public float SpawnTime { get; set; }
    public float Delay { get; set; }
    public float TimeStamp { get; set; }
    public int NumberOfPlayers { get; set; }

    public static StartCountdownEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new StartCountdownEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries one int PlayerID; Create takes only the targets.
/// </summary>
public class TankDespawnedEvent : Bolt.Event
{
    public int PlayerID { get; set; }

    public static TankDespawnedEvent Create(GlobalTargets targets)
    {
        return Prepare(new TankDespawnedEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries the old health and the change as separate ints, with the player id, rather than a single
/// new value.
/// </summary>
public class TankHealthChangeEvent : Bolt.Event
{
    public int OldHealth { get; set; }
    public int HealthChange { get; set; }
    public int PlayerID { get; set; }

    public static TankHealthChangeEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new TankHealthChangeEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// An int player and an int ClientFireSource; Create takes only the targets.
/// </summary>
public class TankHonkEvent : Bolt.Event
{
    public int PlayerID { get; set; }
    public int ClientFireSource { get; set; }

    public static TankHonkEvent Create(GlobalTargets targets)
    {
        return Prepare(new TankHonkEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection only, with player, time, weapon type, a turret Quaternion, a
/// velocity multiplier, the fired weapon and a LastShot flag.
/// </summary>
public class TankShootEvent : Bolt.Event
{
    public int PlayerID { get; set; }
    public float ServerTime { get; set; }
    public int WeaponType { get; set; }
    public Quaternion TurretRotation { get; set; }
    public float VelocityMultiplier { get; set; }
    public int FiredWeapon { get; set; }
    public bool LastShot { get; set; }

    public static TankShootEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new TankShootEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Addressed to one connection with an int player and weapon type.
/// </summary>
public class TankShootStopEvent : Bolt.Event
{
    public int PlayerID { get; set; }
    public int WeaponType { get; set; }

    public static TankShootStopEvent Create(BoltConnection connection, ReliabilityModes reliability)
    {
        return Prepare(new TankShootStopEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries both a BoltEntity reference and a NetworkId, plus int health and a string color key;
/// Create takes a single connection.
/// </summary>
public class TankSpawnedEvent : Bolt.Event
{
    public BoltEntity TankEntity { get; set; }
    public int Health { get; set; }
    public string ColorKey { get; set; }
    public NetworkId EntityID { get; set; }

    public static TankSpawnedEvent Create(BoltConnection connection)
    {
        return Prepare(new TankSpawnedEvent(), connection);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries a single bool Open.
/// </summary>
public class ToggleSessionPrivacyEvent : Bolt.Event
{
    public bool Open { get; set; }

    public static ToggleSessionPrivacyEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new ToggleSessionPrivacyEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// A winning player, four fixed int score slots and a MaxScoreReached flag.
/// </summary>
public class UpdateScoreEvent : Bolt.Event
{
    public int WinningPlayer { get; set; }
    public int P1 { get; set; }
    public int P2 { get; set; }
    public int P3 { get; set; }
    public int P4 { get; set; }
    public bool MaxScoreReached { get; set; }

    public static UpdateScoreEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new UpdateScoreEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}

/// <summary>
/// Carries only an int ID.
/// </summary>
public class VehicleSpawnEvent : Bolt.Event
{
    public int ID { get; set; }

    public static VehicleSpawnEvent Create(GlobalTargets targets, ReliabilityModes reliability)
    {
        return Prepare(new VehicleSpawnEvent(), targets);
    }

    protected override void Raise(GlobalEventListenerBase listener)
    {
        (listener as GlobalEventListener)?.OnEvent(this);
    }
}
