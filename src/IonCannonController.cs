/*
 * Networks a steerable ion cannon with Bolt. On attach it hooks the cannon's events and reads the
 * owner from the attach token. The server publishes a position token, and the change callback for
 * that token places the cannon and starts its anticipation. The peer with control then activates
 * input and, on every simulation tick, sends the right stick as a command that ExecuteCommand
 * either applies or corrects.
 */
using Bolt;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(SC_IonCannonBehaviour))]
public class IonCannonController : EntityEventListener<IIonCannonState>
{
    private SC_IonCannonBehaviour ionCannon;
    private ControlledShotInput inputModule;

    // Only initialize controller after firing
    bool active = false;

    // Bolt
    PropertyCallback OnActiveTrigger;

    #region BOLT_EVENTS

    /// <summary>
    /// inputModule survives disable and re-enable, so the component is added only once.
    /// </summary>
    private void OnEnable()
    {
        // Only one module per tank's owner
        if (inputModule == null)
            inputModule = gameObject.AddComponent<ControlledShotInput>();
    }

    private void OnDisable()
    {
        inputModule.Deactivate(ionCannon);
        active = false;
    }

    /// <summary>
    /// Bolt Events Start here
    /// </summary>

    public override void Attached()
    {
        // Server state updates
        OnActiveTrigger = TriggerActive;
        // Any change to the Token property runs TriggerActive.
        state.AddCallback("Token", OnActiveTrigger);

        // The null check keeps the cannon's events from being subscribed again on a later attach.
        if (ionCannon == null)
        {
            ionCannon = GetComponent<SC_IonCannonBehaviour>();

            // Bolt
            ionCannon.OnControlActive += OnActivation; // who controls enables control
            ionCannon.OnAnticipationStarted += UpdateActiveState;
        }

        if (entity.AttachToken != null)
        {
            var at = (ProtocolTokens.IonCannonSettings)entity.AttachToken;

            ionCannon.Owner = (Players)at.owner;
            if (!ionCannon.Active) ionCannon.Activate();
        }

        // Binds the networked transform to the cannon's own transform.
        state.SetTransforms(state.Transform, ionCannon.transform);
    }

    public override void SimulateController()
    {
        // Only control if owner initialized entity
        if (!active)
            return;

        // active is only set by OnActivation, so no commands are queued before control is handed
        // over.
        IIonCannonCommandInput input = IonCannonCommand.Create();

        // Read inputs
        input.RightJoy = inputModule.GetInputDirection();

        // Apply inputs by simulating 1 frame (during prediction or actual)
        entity.QueueInput(input, false);
    }

    public override void ExecuteCommand(Command command, bool resetState)
    {
        IonCannonCommand cmd = (IonCannonCommand)command;

        if (resetState) // server said we're wrong, reset
        {
            // A correction snaps the cannon to the position stored in the command result.
            ionCannon.SetTransformation(cmd.Result.Position);
        }
        else // we are in correct state, carry on
        {
            ionCannon.UpdateRightJoy(cmd.Input.RightJoy);

            ionCannon.UpdateControllableShot();

            // Stores the position reached after this step as the command's result.
            Vector3 pos; ionCannon.GetTransformation(out pos);
            cmd.Result.Position = pos;
        }
    }

    public void UpdateActiveState()
    {
        // Only the server writes the token, and only while Bolt runs. TriggerActive turns its x
        // and z into the cannon position and sets y to 0.
        if (InitBolt.Running && BoltNetwork.IsServer)
        {
            // Initialize attach token info and parenting
            var at = new ProtocolTokens.IonCannonSettings();
            at.x = transform.position.x;
            at.z = transform.position.z;
            state.Token = at;
        }
    }

    private void TriggerActive(IState state, string path, ArrayIndices arrayIndices)
    {
        var s = (IIonCannonState)state;

        // Skipped once the cannon is active, so a token change cannot restart an active cannon.
        if (ionCannon != null && !ionCannon.Active)
        {
            var t = (ProtocolTokens.IonCannonSettings)s.Token;
            ionCannon.SetPosition(new Vector3(t.x, 0f, t.z));
            ionCannon.StartAnticipation();
        }
    }


    #endregion BOLT_EVENTS

    private void OnActivation()
    {
        if (entity.HasControl)
        {
            // Initialize controller
            inputModule.Activate(ionCannon.TankOwner.TankInput.RewiredPlayer, ionCannon);
            // Commands are only sent when the input module reports a player in control.
            active = inputModule.IsPlayerControlled;

            if (!ionCannon.Active) ionCannon.StartAnticipation();
        }
    }
}
