// Stands for the code Bolt generated from the game's network asset: the commands, each its own input, with a result.
using Bolt;
using UnityEngine;

/// <summary>
/// Input half of the tank command. TankCommand implements every one of these properties explicitly,
/// so they are read and written only through this interface, either from Input or from the value
/// Create returns.
/// </summary>
public interface ITankCommandInput : ICommandInput
{
    Vector3 LeftJoy { get; set; }
    Vector3 RightJoy { get; set; }
    Vector3 LastLeftJoy { get; set; }
    bool FireAddon { get; set; }
    bool FireBarrel { get; set; }
    bool FireBarrelStopped { get; set; }
    bool Honk { get; set; }
    int CurrentAddonWeapon { get; set; }
    int CurrentBarrelWeapon { get; set; }
    bool Slippery { get; set; }
    bool InstantBarrelRotation { get; set; }
}

/// <summary>
/// Result half of the tank command, a plain class whose properties start at their type defaults
/// until assigned: zero vectors, zero floats and ints, false, and all-zero quaternions rather than
/// Quaternion.identity.
/// </summary>
public class TankCommandResult
{
    public Vector3 Position { get; set; }
    public Quaternion HullRotation { get; set; }
    public Quaternion TurretRotation { get; set; }
    public Vector3 Velocity { get; set; }
    public float MovementMagnitude { get; set; }
    public int DriveDirectionEnum { get; set; }
    public float MovementDirection { get; set; }
    public float MoveSpeed { get; set; }
    public Vector3 LastLeftJoy { get; set; }
    public float SlipperyLerper { get; set; }
    public bool Slippery { get; set; }
    public Vector3 AddedForce { get; set; }
    public float StunMultiplier { get; set; }
    public Vector3 BotRotationTarget { get; set; }
}

/// <summary>
/// The command object is also its own input, so no separate input instance exists and writes
/// through Input land on this command.
/// </summary>
public class TankCommand : Command, ITankCommandInput
{
    Vector3 ITankCommandInput.LeftJoy { get; set; }
    Vector3 ITankCommandInput.RightJoy { get; set; }
    Vector3 ITankCommandInput.LastLeftJoy { get; set; }
    bool ITankCommandInput.FireAddon { get; set; }
    bool ITankCommandInput.FireBarrel { get; set; }
    bool ITankCommandInput.FireBarrelStopped { get; set; }
    bool ITankCommandInput.Honk { get; set; }
    int ITankCommandInput.CurrentAddonWeapon { get; set; }
    int ITankCommandInput.CurrentBarrelWeapon { get; set; }
    bool ITankCommandInput.Slippery { get; set; }
    bool ITankCommandInput.InstantBarrelRotation { get; set; }

    /// <summary>
    /// Returns this instance viewed as ITankCommandInput, the only way to reach the explicitly
    /// implemented input properties from a TankCommand reference.
    /// </summary>
    public ITankCommandInput Input
    {
        get { return this; }
    }

    /// <summary>
    /// One result object is created with each command and the reference cannot be reassigned,
    /// though its properties stay writable.
    /// </summary>
    public TankCommandResult Result { get; } = new TankCommandResult();

    /// <summary>
    /// Returns only the input view, so code holding the returned value needs a cast back to
    /// TankCommand to reach Result.
    /// </summary>
    public static ITankCommandInput Create()
    {
        return new TankCommand();
    }
}

public interface IControlledMissileCommandInput : ICommandInput
{
    Vector3 RightJoy { get; set; }
}

public class ControlledMissileCommandResult
{
    public Vector3 Position { get; set; }
    public Quaternion Rotation { get; set; }
    public Vector3 TargetVelocity { get; set; }
}

/// <summary>
/// Same input-is-self pattern as TankCommand, with a single joystick vector in and position,
/// rotation and target velocity out.
/// </summary>
public class ControlledMissileCommand : Command, IControlledMissileCommandInput
{
    Vector3 IControlledMissileCommandInput.RightJoy { get; set; }

    public IControlledMissileCommandInput Input
    {
        get { return this; }
    }

    public ControlledMissileCommandResult Result { get; } = new ControlledMissileCommandResult();

    public static IControlledMissileCommandInput Create()
    {
        return new ControlledMissileCommand();
    }
}

public interface IIonCannonCommandInput : ICommandInput
{
    Vector3 RightJoy { get; set; }
}

public class IonCannonCommandResult
{
    public Vector3 Position { get; set; }
}

/// <summary>
/// Same pattern again, narrowed to one joystick vector in and one position out.
/// </summary>
public class IonCannonCommand : Command, IIonCannonCommandInput
{
    Vector3 IIonCannonCommandInput.RightJoy { get; set; }

    public IIonCannonCommandInput Input
    {
        get { return this; }
    }

    public IonCannonCommandResult Result { get; } = new IonCannonCommandResult();

    public static IIonCannonCommandInput Create()
    {
        return new IonCannonCommand();
    }
}

public interface ISyncronizeTimerCommandInput : ICommandInput
{
    float Tick { get; set; }
}

public class SyncronizeTimerCommandResult
{
    public float Time { get; set; }
}

/// <summary>
/// Same pattern with a single float each way; a float keeps only about seven significant digits, so
/// a value near 100000 resolves only in steps of about 0.008.
/// </summary>
public class SyncronizeTimerCommand : Command, ISyncronizeTimerCommandInput
{
    float ISyncronizeTimerCommandInput.Tick { get; set; }

    public ISyncronizeTimerCommandInput Input
    {
        get { return this; }
    }

    public SyncronizeTimerCommandResult Result { get; } = new SyncronizeTimerCommandResult();

    public static ISyncronizeTimerCommandInput Create()
    {
        return new SyncronizeTimerCommand();
    }
}
