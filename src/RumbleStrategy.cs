/// <summary>
/// Per-tank controller rumble, swapped through TankInput.SetNewRumbleStrategy and run each
/// simulation tick with the tank's Rewired player, which may be null.
/// </summary>
public abstract class RumbleStrategy
{
    public abstract void Initialize(TankInput tankInput);
    public abstract void Terminate();
    public abstract void SimulateController(Rewired.Player player);
}
