using UnityEngine;
using Bolt;

/// <summary>
/// 
/// This mono behaviour is used on the entities within the game to create timebased actions, like the trap, loopingparticle effects, camera shake etc.
/// This component will sync the time throughout the network.
/// 
/// </summary>
public class BoltSyncronizeTimer : EntityBehaviour<ISyncronizeTimerState>
{
    /// <summary>
    /// Set by ResetTimer and consumed by the next ExecuteCommand.
    /// </summary>
    bool reset;
    float timer;

    public float Timer
    {
        get
        {
            return timer;
        }

        set
        {
            timer = value;
        }
    }

    /// <summary>
    /// Resets the clock.
    /// </summary>
    public void ResetTimer()
    {
        // Only the server resets; on clients this does nothing.
        if (BoltNetwork.IsServer)
        {
            timer = 0;
            state.Time = 0;
            reset = true;
        }
    }

    public override void Attached()
    {
        ProtocolTokens.LoadingObjectInfo loadedToken = (ProtocolTokens.LoadingObjectInfo)entity.AttachToken;

        if (BoltNetwork.IsServer)
        {
            // The server seeds state from the local timer, so a Timer value set before attach
            // carries over.
            state.Time = timer;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
        {
            Debug.Log("BoltSyncronizeTimer | NetworkId/Pos: " + entity.NetworkId + " / " + transform.position);
        }

        if (BoltNetwork.IsClient)
        {
            // Clients take their scale from the attach token.
            Vector3 scale = new Vector3(loadedToken.xScale, loadedToken.yScale, loadedToken.zScale);
            transform.localScale = scale;

            if (GetComponent<Saveable_Entity>() != null)
            {
                if (GetComponent<BoltEntity>() != null)
                {
                    BoltEntityLoadingCallbacks.AddSpawnedObject(this.gameObject, loadedToken.index);
                }
                else if (GetComponentInParent<BoltEntity>() != null)
                {
                    BoltEntityLoadingCallbacks.AddSpawnedObject(GetComponentInParent<BoltEntity>().gameObject, loadedToken.index);
                }
            }
        }
    }

    /// <summary>
    /// No current smart way to have the physics running at 0.2f but the actual simulation speed at 60 fps.
    /// </summary>
    public override void SimulateController()
    {
        // Only the server queues input; each tick carries that frame's deltaTime.
        if (BoltNetwork.IsServer == false)
        {
            return;
        }

        ISyncronizeTimerCommandInput input = SyncronizeTimerCommand.Create();
        input.Tick = Time.deltaTime;
        entity.QueueInput(input);
    }



    /// <summary>
    /// Water fall gets disabled when falling back in. This solves that problem and guarantees the correct timing.
    /// </summary>
    /// <param name="command"></param>
    /// <param name="resetState"></param>
    public override void ExecuteCommand(Command command, bool resetState)
    {
        SyncronizeTimerCommand cmd = (SyncronizeTimerCommand)command;

        // On a reset Bolt replays from the stored result; otherwise the tick accumulates, e.g. 1.0
        // plus 0.016 gives 1.016.
        if (resetState)
        {
            timer = cmd.Result.Time;
        }
        else
        {
            timer += cmd.Input.Tick;
            cmd.Result.Time = timer;
            state.Time = timer;
        }

        // Checked after the tick is added: state and result read 0, while timer keeps that tick,
        // e.g. 0.016.
        if (reset)
        {
            state.Time = 0;
            cmd.Result.Time = 0;
            reset = false;
        }
    }
}
