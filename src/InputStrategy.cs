/*
 * Contract through which TankInput drives local, AI or other input sources for one tank.
 * InputBlock lets callers suppress movement or shooting.
 */
using UnityEngine;

public abstract class InputStrategy
{
    public abstract void Initialize(TankInput tankInput);
    public abstract void Terminate();
    public abstract void UpdateStrategy(TankInput tankInput);
    public abstract void SimulateController(TankInput tankInput);
    public abstract void ExecuteCommand(TankInput tankInput, Bolt.Command command, bool resetState);
    public abstract void FixedUpdateStrategy(TankInput tankInput);
    public bool InputBlock { set; get; } = false;    
}
