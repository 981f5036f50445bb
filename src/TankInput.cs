/*
 * Routes a tank's input through swappable strategies. Initialize caches the tank components,
 * installs an inactive rumble strategy, and registers the tank, hull and turret transforms with
 * the networked state. Update, SimulateController and ExecuteCommand then pass each frame,
 * controlled step and received command to the current input strategy. The rumble strategy is
 * handed the Rewired player.
 */
using UnityEngine;

public class TankInput : Bolt.EntityBehaviour<ITankState>
{
    protected PlayerType playerType;

    protected TankBehaviour tankBehaviour;
    protected TankShooting tankShooting;
    [SerializeField]
    protected Rewired.Player rewiredPlayer;

    protected Players owner = Players.NONE;

    public System.Action OnFetchInput;

    #region Getter and Setter

    public PlayerType PlayerType
    {
        get { return playerType; }
        set { playerType = value; }
    }

    public Rewired.Player RewiredPlayer
    {
        get { return rewiredPlayer; }
        set { rewiredPlayer = value; }
    }

    public Players Owner
    {
        get { return owner; }
        set { owner = value; }
    }

    public TankBehaviour TankBehaviour
    {
        get { return tankBehaviour; }
    }

    public TankShooting TankShooting
    {
        get { return tankShooting; }
    }

    public InputStrategy InputStrategy { get; set; }

    public RumbleStrategy RumbleStrategy { get; set; }

    #endregion

    public virtual void Initialize()
    {
        tankBehaviour = GetComponent<TankBehaviour>();
        tankShooting = GetComponent<TankShooting>();
        RumbleStrategy = new RumbleInactive();
		RumbleStrategy.Initialize(this);
  
        state.SetTransforms(state.TankTransform, transform, tankBehaviour.TankVisualParent);
        state.SetTransforms(state.HullTransform, tankBehaviour.TankHull);
        state.SetTransforms(state.TurretTransform, tankBehaviour.TankTurret);
    }

    private void OnDestroy()
    {
        if (InputStrategy != null)
        {
            InputStrategy.Terminate();
        }
    }

    /// <summary>
    /// Replaces the input strategy and initializes it with this input. Input strategies are
    /// terminated only in OnDestroy, and only the one that is current at that point.
    /// </summary>
    public void SetNewInputStrategy(InputStrategy newInputStrategy)
    {
        InputStrategy = newInputStrategy;
        InputStrategy.Initialize(this);
    }

    /// <summary>
    /// The old rumble strategy is terminated before the new one is initialized, so this method
    /// never leaves two running together.
    /// </summary>
    public void SetNewRumbleStrategy(RumbleStrategy newRumbleStrategy)
    {
        if (RumbleStrategy != null)
        {
            RumbleStrategy.Terminate();
        }

        RumbleStrategy = newRumbleStrategy;
        RumbleStrategy.Initialize(this);
    }

    /// <summary>
    /// Raises OnFetchInput for whatever has subscribed, and does nothing if no one has.
    /// </summary>
    public virtual void FetchInput()
    {
        OnFetchInput?.Invoke();
    }

    private void Update()
    {
        if (InputStrategy != null)
        {
            InputStrategy.UpdateStrategy(this);
        }
    }

    public override void SimulateController()
    {
        if (InputStrategy != null)
        {
            InputStrategy.SimulateController(this);
        }

        if (RumbleStrategy != null)
        {
            RumbleStrategy.SimulateController(rewiredPlayer);
        }
    }

    /// <summary>
    /// Server : Execute the client command
    /// </summary>
    public override void ExecuteCommand(Bolt.Command command, bool resetState)
    {
        // Unlike the other forwarding methods, this one has no null check, so an input strategy
        // must be set before any command is executed.
        InputStrategy.ExecuteCommand(this, command, resetState);
    }
}
