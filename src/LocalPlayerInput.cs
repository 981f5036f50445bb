/*
 * Turns local Rewired input for one tank into Bolt TankCommands, and runs those commands with
 * client-side prediction and server reconciliation. UpdateStrategy collects honk and shoot presses
 * into the shared inputs struct each frame. SimulateController first fires delayed projectile
 * shots, then packs inputs into a command and clears the one-shot flags. ExecuteCommand either
 * predicts, recording the resulting position per server frame, or compares a server-confirmed
 * result with that record and snaps to the server state when they differ. Initialize must run
 * first, since it sets the camera, turret, tankInput and pooled shoot events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LocalPlayerInput : InputStrategy
{
    #region Initialize
    #region ChooseControlSchemeVariable
    [SerializeField]
    private bool useController = true;
    /// <summary>
    /// Chooses the aim source in MovementInput. GotInput overwrites it at runtime to match the
    /// device that produced the latest input.
    /// </summary>
    [Header (">Choose Controlscheme<")]
    [SerializeField] private ControlScheme controlScheme;
    #endregion ChooseControlSchemeVariable

    private Camera mainCamera;
    private TankInput tankInput;
    /// <summary>
    /// Keeps the last raycast hit, so mouse aim holds its target when the ray hits nothing.
    /// </summary>
    private Vector3 mouseCollisionPoint;
    private Transform turret;
    private int correctionBuffer;
    public Action<int, Vector3> OnCommandRecorded;

    private Inputs inputs;
    private Vector3 moveInput = Vector3.zero;
    private Vector3 aimInput = Vector3.zero;

    /// <summary>
    /// Joystick vectors and weapon IDs persist between ticks. The fire and honk flags are latched
    /// by UpdateStrategy and cleared by ResetInput once a command is queued, so a press between two
    /// simulate ticks is sent exactly once.
    /// </summary>
    private struct Inputs
    {
        public Vector3 leftJoyInput;
        public Vector3 rightJoyInput;
        public Vector3 lastLeftJoyInput;
        public bool fireBarrel;
        public bool fireBarrelStopped;
        public bool fireAddon;
        public bool honk;
        public int barrelWeaponID;
        public int addonWeaponID;
    }

    #region ShootEvents
    /// <summary>
    /// Pending delayed shots live in shootEvents; fired ones go back to unusedShootEvents for
    /// reuse. shotTimeDelayMS is overwritten from ping in Initialize.
    /// </summary>
    private List<ShootEvent> shootEvents = new List<ShootEvent>();
    private Queue<ShootEvent> unusedShootEvents = new Queue<ShootEvent>();
    private float shotTimeDelayMS = 50f;
    #endregion ShootEvents

    #region Correction
    private int correctionBufferLimit = 3;
    /// <summary>
    /// Set to true on every server-confirmed command and cleared by CompareWithCommandRecord when
    /// the prediction matched. PerformCommand and TankMove also read it to decide whether replayed
    /// commands re-simulate movement.
    /// </summary>
    private bool performServerCorrection = true;

    /// <summary>
    /// Records are enqueued in the order TankMove runs, so the oldest server frame is at the front.
    /// </summary>
    private Queue<CommandResultRecord> commandRecordQueue = new Queue<CommandResultRecord>();

    /// <summary>
    /// Snapshot of the predicted state after running the command for frameIndex. approvalState
    /// starts as PENDING, the enum's zero value, until PerformTankCorrection creates an APPROVED
    /// record from server data.
    /// </summary>
    private class CommandResultRecord
    {
        public enum ApprovalState
        {
            PENDING,
            APPROVED
        }

        public int frameIndex;
        public Vector3 position;
        public Vector3 rotation;
        public bool slippery;

        public ApprovalState approvalState {
            get; set;
        }

        public CommandResultRecord(int frameIndex, Vector3 position, Vector3 rotation, bool slippery)
        {
            this.frameIndex = frameIndex;
            this.position = position;
            this.rotation = rotation;
            this.slippery = slippery;
        }
    }
    #endregion Correction

    /// <summary>
    /// DelegateInputCheck runs before this.tankInput is assigned. GotInput reads that field only
    /// when Rewired raises an event, not during registration.
    /// </summary>
    public override void Initialize(TankInput tankInput)
    {
        mainCamera = Camera.main;

        SetShotDelayBasedOnPing();

        DelegateInputCheck(tankInput);

        // Replaces the serialized mask with a single-bit mask for the mouse collision layer; for
        // example, layer 9 gives 1 << 9 = 512.
        cursorRayMask = 1 << TagsAndLayersUtil.mouseCollisionLayer;

        this.tankInput = tankInput;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT))
        {
            Debug.Log("<Color=Yellow>Initialize localPlayerInput</Color>");
        }
        tankInput.TankBehaviour.OnResetTank += OnRespawn;

        turret = tankInput.TankBehaviour.TankTurretMiddle;
        // Pre-fills the shot pool with five events. GetUnusedPoolEvent grows it further on demand.
        for (int i = 0; i < 5; i++)
        {
            CreateNewUnusedPoolEvent();
        }
    }

    private void SetShotDelayBasedOnPing()
    {
        shotTimeDelayMS = Network_ConnectionManager.Ping;
        // The value is clamped to 0–50, so a ping of 120 gives a 50 ms delay and a ping of 30
        // gives 30.
        shotTimeDelayMS = Mathf.Clamp(shotTimeDelayMS, 0, 50);
    }

    void CreateNewUnusedPoolEvent()
    {
        unusedShootEvents.Enqueue(new ShootEvent());
    }

    /// <summary>
    /// When the pool is empty, one new event is created and dequeued straight away, so this never
    /// returns from an empty queue.
    /// </summary>
    ShootEvent GetUnusedPoolEvent()
    {
        if (unusedShootEvents.Count > 0)
        {
            return unusedShootEvents.Dequeue();
        }
        else
        {
            CreateNewUnusedPoolEvent();
            return unusedShootEvents.Dequeue();
        }
    }

    /// <summary>
    /// Undoes the respawn subscription and the Rewired delegates added in Initialize.
    /// </summary>
    public override void Terminate()
    {
        tankInput.TankBehaviour.OnResetTank -= OnRespawn;
        tankInput.RewiredPlayer.RemoveInputEventDelegate(gotInput, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.AxisActiveChanged);
        tankInput.RewiredPlayer.RemoveInputEventDelegate(gotInput, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonPressed);
        tankInput.RewiredPlayer.RemoveInputEventDelegate(gotInput, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonPressed);
    }

    /// <summary>
    /// Dropping all records after a tank reset means pre-reset predictions are never compared
    /// against post-reset server results. With an empty queue, the next confirmed command is
    /// corrected.
    /// </summary>
    private void OnRespawn()
    {
        commandRecordQueue.Clear();
    }

    #region cmdVariables
    /// <summary>
    /// These statics are shared by every LocalPlayerInput. inputRotationAddon rotates both move and
    /// stick-aim vectors, inputLock zeroes movement and skips shooting, and
    /// compareWithCommandRecord enables the prediction check in ExecuteCommand.
    /// </summary>
    static public Quaternion inputRotationAddon = Quaternion.identity;
    static public bool inputLock = false;
    static public bool compareWithCommandRecord = true;
    #endregion cmdVariables

    public override void UpdateStrategy(TankInput tankInput)
    {
        if (tankInput.RewiredPlayer == null)
        {
            return;
        }

        // Honk is latched even while InputBlock is set; only shooting is gated here.
        FetchHonkInput(tankInput);
        if (!InputBlock)
        {
            ShootingInput(tankInput);           
        }
        tankInput.TankBehaviour.UpdateTimers();
    }

    public override void SimulateController(TankInput tankInput)
    {
        // Due shots are fired before the new command is built, so a shot queued on an earlier tick
        // resolves before this tick's input.
        CheckShootEvents(tankInput);
        CreateInputCommand(tankInput);

    }

    /// <summary>
    /// Only the one-shot flags are cleared. Stick vectors and weapon IDs carry over to the next
    /// command.
    /// </summary>
    void ResetInput()
    {
        inputs.fireAddon = false;
        inputs.fireBarrel = false;
        inputs.fireBarrelStopped = false;
        inputs.honk = false;
    }

    void CreateInputCommand(TankInput tankInput)
    {
        if (tankInput.RewiredPlayer == null)
            return;

        if (!InputBlock)
        {
            // While InputBlock is set, the sticks keep their previous values, and those stale
            // values are still packed into the command.
            MovementInput(tankInput);
        }

        ITankCommandInput input = TankCommand.Create();
        
        input.LeftJoy = inputs.leftJoyInput;
        input.RightJoy = inputs.rightJoyInput; 

        input.FireAddon = inputs.fireAddon;
        input.FireBarrel = inputs.fireBarrel;
        input.FireBarrelStopped = inputs.fireBarrelStopped;

        // LastLeftJoy and the Slippery and InstantBarrelRotation fields are taken from the tank's
        // current state, not from the inputs struct.
        input.LastLeftJoy = tankInput.TankBehaviour.LastLeftJoy;
        input.Honk = inputs.honk;
        input.CurrentAddonWeapon = inputs.addonWeaponID;
        input.CurrentBarrelWeapon = inputs.barrelWeaponID;
        input.Slippery = tankInput.TankBehaviour.SlipperyTriggerable.TriggerableBool;
        input.InstantBarrelRotation = tankInput.TankBehaviour.InstantBarrelRotation;
        tankInput.entity.QueueInput(input);
        // Clearing happens after queuing, so each latched press appears in one command only.
        ResetInput();
    }

    void CheckShootEvents(TankInput tankInput)
    {
        // Iterating backwards keeps indices valid while RemoveAt removes fired events.
        for (int i = shootEvents.Count - 1; i >= 0; i--)
        {
            ShootEvent firedEvent = shootEvents[i];
            float shootEventTime = firedEvent.DecreaseShotDelay();
            // DecreaseShotDelay returns the remaining delay. A shot fires once that value drops
            // below zero, which is after shotTimeDelayMS has been counted down.
            if (shootEventTime < 0)
            {
                Transform tankTurret = tankInput.TankShooting.Turret;
                Quaternion savedOldRot = tankTurret.rotation;
                // The turret is turned to its rotation at command time so the projectile leaves at
                // the aim the player had. It is restored after firing.
                tankTurret.rotation = firedEvent.RotationAtFire;
                bool isClient = BoltNetwork.IsClient;
                switch (firedEvent.weaponToShoot)
                {
                    case ShootEvent.WeaponToShoot.BARREL:
                        // If the player switched weapons during the delay, the shot still uses the
                        // weapon ID recorded at fire time, through FirePreviousBarrelWeapon or
                        // FirePreviousAddonWeapon.
                        if (tankInput.TankShooting.CurrentBarrelWeapon.ID == firedEvent.WeaponID)
                            tankInput.TankShooting.FireBarrelWeapon(isClient);
                        else
                            tankInput.TankShooting.FirePreviousBarrelWeapon(firedEvent.WeaponID, isClient);
                        break;
                    case ShootEvent.WeaponToShoot.ADDON:
                        if (tankInput.TankShooting.CurrentAddonWeapon.ID == firedEvent.WeaponID)
                            tankInput.TankShooting.FireAddonWeapon(isClient);
                        else
                            tankInput.TankShooting.FirePreviousAddonWeapon(firedEvent.WeaponID, isClient);
                        break;
                    default:
                        break;
                }
            
                tankTurret.rotation = savedOldRot;
                // returns to what it was before
                unusedShootEvents.Enqueue(shootEvents[i]);
                shootEvents.RemoveAt(i);
            }
        }
    }

    private void MovementInput(TankInput tankInput)
    {
        inputs.lastLeftJoyInput = inputs.leftJoyInput;
        // The aim is cleared every tick, so a locked tank, or a control scheme other than
        // Controller or Keyboard, sends zero aim.
        inputs.rightJoyInput.x = inputs.rightJoyInput.z = 0.0f;
        if (inputLock)
        {
            inputs.leftJoyInput.x = inputs.leftJoyInput.z = 0.0f;
            return;
        }
        // Axis 1 = axis x // Axis 2 = axis z
        moveInput.x = tankInput.RewiredPlayer.GetAxis(RewiredInputStrings.tankMoveHorizontal); // Move Horizontal 
        moveInput.z = tankInput.RewiredPlayer.GetAxis(RewiredInputStrings.tankMoveVertical); // Move Vertical 

        inputs.leftJoyInput = inputRotationAddon * moveInput;

        // Normalising only above length 1 caps diagonals, for example (1,0,1) of length 1.414
        // becomes a unit vector, while partial stick deflections keep their smaller magnitude.
        if (inputs.leftJoyInput.magnitude > 1)
            inputs.leftJoyInput.Normalize();

        switch (controlScheme)
        {
            case ControlScheme.Controller:
                {
                    aimInput.x = tankInput.RewiredPlayer.GetAxis(RewiredInputStrings.tankAimHorizontal); // Look Horizontal 
                    aimInput.z = tankInput.RewiredPlayer.GetAxis(RewiredInputStrings.tankAimVertical); // Look Vertical 

                    inputs.rightJoyInput = inputRotationAddon * aimInput;
                    break;
                }
            case ControlScheme.Keyboard:
                {
                    Vector3 mousePosition = Input.mousePosition;

                    RaycastHit hit;
                    // The ray only tests the mouse collision layer. A miss leaves
                    // mouseCollisionPoint at its previous value.
                    if (Physics.Raycast(mainCamera.ScreenPointToRay(mousePosition), out hit, Mathf.Infinity, cursorRayMask))
                    {
                        if (hit.collider != null)
                        {
                            mouseCollisionPoint = hit.point;
                        }
                    }

                    inputs.rightJoyInput = mouseCollisionPoint - turret.position;

                    // Flattening to the ground plane before normalising gives a pure horizontal
                    // aim direction from the turret to the cursor point.
                    inputs.rightJoyInput.y = 0;
                   
                    inputs.rightJoyInput.Normalize();

                    if (cursorVisual != null)
                        cursorVisual.position = Input.mousePosition;
                    break;
                }
        }
    }

    private void FetchHonkInput(TankInput tankInput)
    {
        // Only the press-down frame latches honk, so holding the button does not repeat it.
        if (tankInput.RewiredPlayer.GetButtonDown(RewiredInputStrings.tankHonk))
        {
            inputs.honk = true;
        }
    }

    private void ShootingInput(TankInput tankInput)
    {
        if (inputLock)
            return;

        // The barrel fires every tick while held and records the current weapon ID. Release only
        // sets fireBarrelStopped when the button is no longer held. The addon below fires on
        // press-down only.
        if (tankInput.RewiredPlayer.GetButton(RewiredInputStrings.tankShootBarrel) && tankInput.gameObject.activeSelf)
        {
            inputs.barrelWeaponID = tankInput.TankShooting.CurrentBarrelWeapon.ID;
            inputs.fireBarrel = true;
        }
        else if (tankInput.RewiredPlayer.GetButtonUp(RewiredInputStrings.tankShootBarrel))
        {
            inputs.fireBarrelStopped = true;
        }

        if (tankInput.RewiredPlayer.GetButtonDown(RewiredInputStrings.tankShootAddon))
        {
            inputs.addonWeaponID = tankInput.TankShooting.CurrentAddonWeapon.ID;
            inputs.fireAddon = true;
        }
    }

   
    private void DelegateInputCheck(TankInput tankInput)
    {
        if (tankInput.RewiredPlayer != null)
        {
            // The same handler is registered for axis-activity and button-press events. Whichever
            // device generated the event decides the control scheme.
            gotInput += GotInput;
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT))
                Debug.Log("<Color=Green>DelegateInputCheck</Color>");
            tankInput.RewiredPlayer.AddInputEventDelegate(gotInput, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.AxisActiveChanged);
            tankInput.RewiredPlayer.AddInputEventDelegate(gotInput, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonPressed);
            tankInput.RewiredPlayer.AddInputEventDelegate(gotInput, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonPressed);
        }
    }

    private Action<Rewired.InputActionEventData> gotInput;

    [SerializeField] Transform cursorVisual;
    [SerializeField] LayerMask cursorRayMask;
    
    private void GotInput(Rewired.InputActionEventData inputData)
    {
        // The first current input source of the triggering action is checked. A joystick map
        // selects stick aiming with gradual turret turning; anything else selects mouse aiming
        // with instant barrel rotation.
        if (Controller(tankInput.RewiredPlayer.GetCurrentInputSources(inputData.actionName)[0].controllerMap.ToString()))
        {
            controlScheme = ControlScheme.Controller;
            useController = true;
            tankInput.TankBehaviour.InstantBarrelRotation = false; // here you can controll if you want rotating turret instantly
        }
        else
        {
            controlScheme = ControlScheme.Keyboard;
            useController = false;
            tankInput.TankBehaviour.InstantBarrelRotation = true; // here you can controll if you want rotating turret instantly
        }
    }
    #endregion Initialize

    #region ExecuteCommand
    public override void ExecuteCommand(TankInput tankInput, Bolt.Command command, bool resetState)
    {
        TankCommand tankCommand = (TankCommand)command;

        // A true resetState carries a server-confirmed Result. A false resetState is a local
        // prediction or a replay after correction.
        if (resetState)
        {
            // Records are discarded from the front until one matches the confirmed frame. For
            // example, queue frames 10, 11, 12 with ServerFrame 11 drops 10. If no record matches,
            // the queue empties and a correction follows.
            while (commandRecordQueue.Count > 0 && commandRecordQueue.Peek().frameIndex != tankCommand.ServerFrame)
            {
                commandRecordQueue.Dequeue();
            }

            performServerCorrection = true;

            if (compareWithCommandRecord)
            {
                CompareWithCommandRecord(tankCommand);
            }

            if (performServerCorrection)
            {
                PerformTankCorrection(tankInput, tankCommand);
            }
        }
        else
        {
            PerformCommand(tankInput, tankCommand);
        }
    }

    /// <summary>
    /// Holds the ServerFrame of the last command executed for the first time. TankMove uses it to
    /// skip the client physics-mirror step for that frame.
    /// </summary>
    int lastExecutedCommandIndex;

    private void PerformCommand(TankInput tankInput, TankCommand cmd)
    {
        // Honk and shooting run only on first execution, so replayed commands don't repeat sounds
        // or shots. Honk is placed before the InputBlock check so it still works while blocked.
        if (cmd.IsFirstExecution)
        {
            TankHonk(tankInput, cmd);
        }

        if (InputBlock)
            return;

        // Replays only move the tank when the last confirmed command needed a correction.
        // Otherwise the predicted state stands and replay is skipped.
        if (cmd.IsFirstExecution || performServerCorrection)
        {
            TankMove(tankInput, cmd);
        }

        if (cmd.IsFirstExecution) //Only shoot when its not a repredict command
        {
            TankShoot(tankInput, cmd);
            lastExecutedCommandIndex = cmd.ServerFrame;
        }
    }


    static void TankHonk(TankInput tankInput, TankCommand cmd)
    {
        if (cmd.Input.Honk)
        {
            tankInput.TankBehaviour.Honk();
        }
    }

    private void TankShoot(TankInput tankInput, TankCommand cmd)
    {
        if (cmd.Input.FireBarrel)
        {
            // Hitscan fires at once. A projectile fires at once in single player; otherwise it is
            // queued as a delayed ShootEvent with the current turret rotation and fired later by
            // CheckShootEvents.
            switch (tankInput.TankShooting.CurrentBarrelWeapon.Weapon.WeaponSetting.weaponDamageMethod)
            {
                case WeaponDamageMethod.HITSCAN:
                    tankInput.TankShooting.FireBarrelWeapon(BoltNetwork.IsClient);
                    break;
                case WeaponDamageMethod.PROJECTILE:
                    {
                        if (BoltNetwork.IsSinglePlayer)
                        {
                            tankInput.TankShooting.FireBarrelWeapon(false);
                        }
                        else
                        {
                            ShootEvent shootEvent = GetUnusedPoolEvent();
                            shootEvents.Add(shootEvent);
                            shootEvent.Initialize(ShootEvent.WeaponToShoot.BARREL, cmd.Input.CurrentBarrelWeapon, shotTimeDelayMS, tankInput.TankShooting.Turret.rotation);
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        if (cmd.Input.FireAddon)
        {
            // Addon firing is skipped when no addon weapon is equipped.
            if (tankInput.TankShooting.CurrentAddonWeapon.Weapon != null)
            {
                switch (tankInput.TankShooting.CurrentAddonWeapon.Weapon.WeaponSetting.weaponDamageMethod)
                {
                    case WeaponDamageMethod.HITSCAN:
                        tankInput.TankShooting.FireAddonWeapon(false);
                        break;
                    case WeaponDamageMethod.PROJECTILE:
                        {
                            if (BoltNetwork.IsSinglePlayer)
                            {
                                tankInput.TankShooting.FireAddonWeapon(false);
                            }
                            else
                            {
                                ShootEvent shootEvent = GetUnusedPoolEvent();
                                shootEvents.Add(shootEvent);
                                shootEvent.Initialize(ShootEvent.WeaponToShoot.ADDON, cmd.Input.CurrentAddonWeapon, shotTimeDelayMS, tankInput.TankShooting.Turret.rotation);
                            }
                            break;
                        }
                }
            }
        }        

    }

    private void TankMove(TankInput tankInput, TankCommand cmd)
    {
        // Execute command
        tankInput.TankBehaviour.SetMovementVariables(cmd.Input.LeftJoy, cmd.Input.RightJoy);

        tankInput.TankBehaviour.UpdateTankBehaviour();

        // The server steps the physics mirror for every tank on each move. A client steps it only
        // during a correction replay for a frame other than the last first-executed one, then
        // copies the mirrored data back onto this tank.
        if (BoltNetwork.IsServer)
        {
            PhysicsMirror.UpdateAllTanks();
            PhysicsMirror.SimulatePhysics();
        }
        else if (BoltNetwork.IsClient && performServerCorrection && cmd.ServerFrame != lastExecutedCommandIndex)
        {
            PhysicsMirror.UpdateAllTanks();
            PhysicsMirror.SimulatePhysics();
            TankBehaviour.TankData tankData = PhysicsMirror.GetTankData(tankInput.Owner);
            tankInput.TankBehaviour.SetTankData(tankData);
        }

   
        // Clients record the predicted position, turret angles and slippery flag per server frame.
        // CompareWithCommandRecord later checks them against the server result.
        if (BoltNetwork.IsClient)
        {
            CommandResultRecord resultRecord = new CommandResultRecord(cmd.ServerFrame,
                                                                       tankInput.TankBehaviour.RigidBody.position,
                                                                       tankInput.TankBehaviour.TankTurret.eulerAngles,
                                                                       tankInput.TankBehaviour.SlipperyTriggerable.TriggerableBool);
            commandRecordQueue.Enqueue(resultRecord);
        }
    }

    /// <summary>
    /// Snaps the tank to the server's result, then starts smoothing for the visible correction. The
    /// record queue is reset to one APPROVED entry for this frame, and later replays predict from
    /// it.
    /// </summary>
    private void PerformTankCorrection(TankInput tankInput, TankCommand cmd)

    {
        // Apply authoritative result
        tankInput.TankBehaviour.RigidBody.position = cmd.Result.Position;
        tankInput.TankBehaviour.TankHull.rotation = cmd.Result.HullRotation;
        tankInput.TankBehaviour.TankTurret.rotation = cmd.Result.TurretRotation;

        //Rigidbody has synced position, velocity and rotation so setting it by hand is not neccessary

        tankInput.TankBehaviour.currentVelocity = cmd.Result.Velocity;
        tankInput.TankBehaviour.MovementMagnitude = cmd.Result.MovementMagnitude;
        tankInput.TankBehaviour.DriveDirectionEnum = (TankBehaviour.DriveDirection)cmd.Result.DriveDirectionEnum;
        tankInput.TankBehaviour.MoveDirection = cmd.Result.MovementDirection;
        tankInput.TankBehaviour.MoveSpeed = cmd.Result.MoveSpeed;
        tankInput.TankBehaviour.LastLeftJoy = cmd.Result.LastLeftJoy;
        tankInput.TankBehaviour.SlipperyLerper = cmd.Result.SlipperyLerper;
        tankInput.TankBehaviour.SlipperyTriggerable.TriggerableBool = cmd.Result.Slippery;
        tankInput.TankBehaviour.AddedForce = cmd.Result.AddedForce;
        tankInput.TankBehaviour.StunMultiplier = cmd.Result.StunMultiplier;
        tankInput.TankBehaviour.BotRotationTarget = cmd.Result.BotRotationTarget;

        tankInput.TankBehaviour.ActivateSmoothCorrection();


        // All subsequently buffered local frames will become invalid.
        // We need to mark the current command as authorative then it
        // becomes the new starting point for further predictions
        CommandResultRecord currentState = new CommandResultRecord(cmd.ServerFrame,
                                                                   tankInput.TankBehaviour.RigidBody.position,
                                                                   tankInput.TankBehaviour.TankTurret.eulerAngles,
                                                                   tankInput.TankBehaviour.SlipperyTriggerable.TriggerableBool);
        
        currentState.approvalState = CommandResultRecord.ApprovalState.APPROVED;

        commandRecordQueue.Clear();
        commandRecordQueue.Enqueue(currentState);

        correctionBuffer = 0;
    }

    /// <summary>
    /// Only the front record is checked, and only its position. An APPROVED record skips
    /// correction, and a PENDING record within 0.09 units also skips it. For example, a predicted
    /// (0,0,0) against a server (0.05,0,0.05) is about 0.071 apart, so no correction; against
    /// (0.1,0,0) it corrects.
    /// </summary>
    private void CompareWithCommandRecord(TankCommand cmd)
    {
        if (commandRecordQueue.Count > 0)
        {
            CommandResultRecord record = commandRecordQueue.Peek();
            if (record != null && record.frameIndex == cmd.ServerFrame)
            {
                // An already approved record is an authoritative state already,
                // so no further correction is performed for it
                if (record.approvalState == CommandResultRecord.ApprovalState.APPROVED)
                {
                    performServerCorrection = false;
                }
                else
                // If the record is not yet approved we compare with the received result and only perform
                // a correction if the state is differing by a certain amount 
                if (Vector3.Distance(record.position, cmd.Result.Position) < 0.09f)
                {
                    performServerCorrection = false;
                    correctionBuffer = 0;
                }
            }
        }
    }
    #endregion ExecuteCommand

    /// <summary>
    /// Exact string match against the joystick map name; any other map counts as keyboard and
    /// mouse.
    /// </summary>
    public bool Controller(string input)
    {
        if (input == RewiredInputStrings.joystickMap)
            return true;

        return false;
    }

    public override void FixedUpdateStrategy(TankInput tankInput)
    {
    }
}
