// Stands for the code Bolt generated from the game's network asset: the entity states.
using Bolt;
using UnityEngine;

/// <summary>
/// State that the tank entity is read through; the three transforms are get-only, so callers change
/// a transform's contents and never swap it for another.
/// </summary>
public interface ITankState : IState
{
    NetworkTransform TankTransform { get; }
    NetworkTransform HullTransform { get; }
    NetworkTransform TurretTransform { get; }
}

/// <summary>
/// Each NetworkTransform is created with the state object and never replaced, because these
/// properties have no setter, so code that holds one keeps the same instance for the state's whole
/// life.
/// </summary>
public class TankNetworkState : Bolt.NetworkState, ITankState
{
    public NetworkTransform TankTransform { get; } = new NetworkTransform();
    public NetworkTransform HullTransform { get; } = new NetworkTransform();
    public NetworkTransform TurretTransform { get; } = new NetworkTransform();
}

/// <summary>
/// Only the transform is get-only here; the five other members are settable values that the
/// implementation routes through the base class's Set.
/// </summary>
public interface IKrokogator : IState
{
    NetworkTransform KrokogatorTransform { get; }
    int TargetPlayer { get; set; }
    int State { get; set; }
    float JawAngle { get; set; }
    Vector3 TargetDirection { get; set; }
    Vector3 BitePositionOffset { get; set; }
}

/// <summary>
/// Every setter passes its backing field by ref, together with its property's name, to the base
/// class's Set, so each write goes through that call; assigning a backing field directly inside the
/// class would skip it.
/// </summary>
public class KrokogatorNetworkState : Bolt.NetworkState, IKrokogator
{
    /// <summary>
    /// Until first set, the fields keep their defaults: 0 for the ints and the float, Vector3.zero
    /// for the vectors.
    /// </summary>
    private int targetPlayer;
    private int state;
    private float jawAngle;
    private Vector3 targetDirection;
    private Vector3 bitePositionOffset;

    public NetworkTransform KrokogatorTransform { get; } = new NetworkTransform();

    public int TargetPlayer
    {
        get { return targetPlayer; }
        // The name is a string literal, not nameof, so renaming a property leaves the old name
        // here unless it is edited too.
        set { Set(ref targetPlayer, value, "TargetPlayer"); }
    }

    public int State
    {
        get { return state; }
        set { Set(ref state, value, "State"); }
    }

    public float JawAngle
    {
        get { return jawAngle; }
        set { Set(ref jawAngle, value, "JawAngle"); }
    }

    public Vector3 TargetDirection
    {
        get { return targetDirection; }
        set { Set(ref targetDirection, value, "TargetDirection"); }
    }

    public Vector3 BitePositionOffset
    {
        get { return bitePositionOffset; }
        set { Set(ref bitePositionOffset, value, "BitePositionOffset"); }
    }
}

public interface IControlledMissileState : IState
{
    NetworkTransform Transform { get; }
}

public class ControlledMissileNetworkState : Bolt.NetworkState, IControlledMissileState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
}

public interface IIonCannonState : IState
{
    NetworkTransform Transform { get; }
    IProtocolToken Token { get; set; }
}

public class IonCannonNetworkState : Bolt.NetworkState, IIonCannonState
{
    /// <summary>
    /// This starts null, so Token reads null until some code sets it.
    /// </summary>
    private IProtocolToken token;

    public NetworkTransform Transform { get; } = new NetworkTransform();

    public IProtocolToken Token
    {
        get { return token; }
        set { Set(ref token, value, "Token"); }
    }
}

public interface IFactoryDroneState : IState
{
    NetworkTransform Transform { get; }
}

public class FactoryDroneNetworkState : Bolt.NetworkState, IFactoryDroneState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
}

public interface ISyncronizeRigidbodyState : IState
{
    NetworkTransform Transform { get; }
    IProtocolToken ObjectInfo { get; set; }
    bool Bool { get; set; }
}

public class SyncronizeRigidbodyNetworkState : Bolt.NetworkState, ISyncronizeRigidbodyState
{
    private IProtocolToken objectInfo;
    /// <summary>
    /// This is called boolValue because bool is a C# keyword; the property can still be called
    /// Bool, since identifiers are case-sensitive.
    /// </summary>
    private bool boolValue;

    public NetworkTransform Transform { get; } = new NetworkTransform();

    public IProtocolToken ObjectInfo
    {
        get { return objectInfo; }
        set { Set(ref objectInfo, value, "ObjectInfo"); }
    }

    public bool Bool
    {
        get { return boolValue; }
        set { Set(ref boolValue, value, "Bool"); }
    }
}

public interface ISyncronizeRotationState : IState
{
    NetworkTransform Transform { get; }
}

public class SyncronizeRotationNetworkState : Bolt.NetworkState, ISyncronizeRotationState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
}

public interface ISyncronizeTransformState : IState
{
    NetworkTransform Transform { get; }
}

public class SyncronizeTransformNetworkState : Bolt.NetworkState, ISyncronizeTransformState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
}

public interface ISyncronizeTimerState : IState
{
    float Time { get; set; }
    int EnumState { get; set; }
}

/// <summary>
/// This is the only state without a NetworkTransform; it carries just a float and an int.
/// </summary>
public class SyncronizeTimerNetworkState : Bolt.NetworkState, ISyncronizeTimerState
{
    private float time;
    private int enumState;

    public float Time
    {
        get { return time; }
        set { Set(ref time, value, "Time"); }
    }

    /// <summary>
    /// EnumState is stored as an int, so a caller that keeps an enum here casts it both ways.
    /// </summary>
    public int EnumState
    {
        get { return enumState; }
        set { Set(ref enumState, value, "EnumState"); }
    }
}
