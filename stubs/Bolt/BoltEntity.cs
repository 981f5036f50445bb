// Stand-in for Bolt: a network entity on this machine: attached with an id and token, its state, control and queued commands.
using System;
using System.Collections.Generic;
using Bolt;
using UnityEngine;

public class BoltEntity : MonoBehaviour
{
    private IState state;
    private readonly List<Command> commands = new List<Command>();

    public bool IsAttached { get; internal set; }
    public NetworkId NetworkId { get; internal set; }
    public IProtocolToken AttachToken { get; internal set; }
    public IProtocolToken ControlGainedToken { get; private set; }
    public bool IsOwner { get; internal set; }
    public bool HasControl { get; private set; }
    public BoltConnection Controller { get; private set; }

    public bool IsControllerOrOwner
    {
        get { return IsOwner || HasControl; }
    }

    public void TakeControl()
    {
        TakeControl(null);
    }

    public void TakeControl(IProtocolToken token)
    {
        HasControl = true;
        ControlGainedToken = token;
        foreach (EntityBehaviour behaviour in Behaviours())
        {
            behaviour.ControlGained();
        }
    }

    public void AssignControl(BoltConnection connection)
    {
        AssignControl(connection, null);
    }

    public void AssignControl(BoltConnection connection, IProtocolToken token)
    {
        Controller = connection;
        ControlGainedToken = token;
    }

    /// <summary>Queues the command the input belongs to; it is executed at the next fixed step.</summary>
    public void QueueInput(ICommandInput input, bool force = false)
    {
        commands.Add((Command)input);
    }

    internal TState GetState<TState>() where TState : IState
    {
        if (!(state is TState))
        {
            // Takes the first concrete class in TState's assembly that implements TState, in place
            // of the state class Bolt generates for the entity.
            Type type = Array.Find(typeof(TState).Assembly.GetTypes(), t => t.IsClass && !t.IsAbstract && typeof(TState).IsAssignableFrom(t));
            state = (IState)Activator.CreateInstance(type);
        }
        return (TState)state;
    }

    internal EntityBehaviour[] Behaviours()
    {
        return GetComponentsInChildren<EntityBehaviour>(true);
    }

    /// <summary>One fixed step: the controller simulates, then the queued commands execute.</summary>
    internal void Simulate()
    {
        if (HasControl)
        {
            foreach (EntityBehaviour behaviour in Behaviours())
            {
                behaviour.SimulateController();
            }
        }
        Command[] queued = commands.ToArray();
        commands.Clear();
        foreach (Command command in queued)
        {
            // Each queued command runs once, always with resetState false. Bolt also replays a
            // controller's commands after the owner corrects them.
            command.ServerFrame = BoltNetwork.ServerFrame;
            command.IsFirstExecution = true;
            foreach (EntityBehaviour behaviour in Behaviours())
            {
                behaviour.ExecuteCommand(command, false);
            }
        }
    }

    private void OnDestroy()
    {
        BoltNetwork.entities.Remove(this);
    }
}
