/// <summary>
/// Rumble strategy that never rumbles; every tank starts with it.
/// </summary>
public class RumbleInactive : RumbleStrategy
{
    public override void Initialize(TankInput tankInput)
    {
    }

    public override void Terminate()
    {
    }

    public override void SimulateController(Rewired.Player player)
    {
    }
}
