using UnityEngine;

/// <summary>
/// Input of a tank steered from another machine: the server runs the commands that tank's client
/// sends and writes the result back, which the client compares with its own prediction.
/// </summary>
public class OnlinePlayerInput : InputStrategy
{
    public override void Initialize(TankInput tankInput)
    {
    }

    public override void Terminate()
    {
    }

    public override void UpdateStrategy(TankInput tankInput)
    {
        tankInput.TankBehaviour.UpdateTimers();
    }

    public override void SimulateController(TankInput tankInput)
    {
    }

    public override void ExecuteCommand(TankInput tankInput, Bolt.Command command, bool resetState)
    {
        // Only the controlling client gets reset commands; the server's own result stands.
        if (resetState)
        {
            return;
        }

        TankCommand cmd = (TankCommand)command;
        TankBehaviour tankBehaviour = tankInput.TankBehaviour;

        // Honk and shots happen once per command, not again when a command is repeated.
        if (cmd.IsFirstExecution && cmd.Input.Honk)
        {
            tankBehaviour.Honk();
        }

        if (!InputBlock)
        {
            tankBehaviour.InstantBarrelRotation = cmd.Input.InstantBarrelRotation;
            tankBehaviour.SetMovementVariables(cmd.Input.LeftJoy, cmd.Input.RightJoy);
            tankBehaviour.UpdateTankBehaviour();

            if (BoltNetwork.IsServer)
            {
                PhysicsMirror.UpdateAllTanks();
                PhysicsMirror.SimulatePhysics();
            }

            if (cmd.IsFirstExecution)
            {
                TankShoot(tankInput.TankShooting, cmd);
            }
        }

        cmd.Result.Position = tankBehaviour.RigidBody.position;
        cmd.Result.HullRotation = tankBehaviour.TankHull.rotation;
        cmd.Result.TurretRotation = tankBehaviour.TankTurret.rotation;
        cmd.Result.Velocity = tankBehaviour.currentVelocity;
        cmd.Result.MovementMagnitude = tankBehaviour.MovementMagnitude;
        cmd.Result.DriveDirectionEnum = (int)tankBehaviour.DriveDirectionEnum;
        cmd.Result.MovementDirection = tankBehaviour.MoveDirection;
        cmd.Result.MoveSpeed = tankBehaviour.MoveSpeed;
        cmd.Result.LastLeftJoy = tankBehaviour.LastLeftJoy;
        cmd.Result.SlipperyLerper = tankBehaviour.SlipperyLerper;
        cmd.Result.Slippery = tankBehaviour.SlipperyTriggerable.TriggerableBool;
        cmd.Result.AddedForce = tankBehaviour.AddedForce;
        cmd.Result.StunMultiplier = tankBehaviour.StunMultiplier;
        cmd.Result.BotRotationTarget = tankBehaviour.BotRotationTarget;
    }

    /// <summary>
    /// A shot sent for a weapon the tank has since replaced is fired from that older weapon.
    /// </summary>
    private void TankShoot(TankShooting tankShooting, TankCommand cmd)
    {
        if (cmd.Input.FireBarrel)
        {
            if (tankShooting.CurrentBarrelWeapon.ID == cmd.Input.CurrentBarrelWeapon)
                tankShooting.FireBarrelWeapon(false);
            else
                tankShooting.FirePreviousBarrelWeapon(cmd.Input.CurrentBarrelWeapon, false);
        }
        else if (cmd.Input.FireBarrelStopped)
        {
            tankShooting.StopShootBarrelWeapon();
        }

        if (cmd.Input.FireAddon)
        {
            if (tankShooting.CurrentAddonWeapon.ID == cmd.Input.CurrentAddonWeapon)
                tankShooting.FireAddonWeapon(false);
            else
                tankShooting.FirePreviousAddonWeapon(cmd.Input.CurrentAddonWeapon, false);
        }
    }

    public override void FixedUpdateStrategy(TankInput tankInput)
    {
    }
}
