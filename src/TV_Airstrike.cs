using UnityEngine;

public class TV_Airstrike : TankVisual
{
    /// <summary>
    /// Visual for the airstrike weapon; adds no behaviour beyond the shared tank visual.
    /// </summary>
    private void Start()
    {
        // Start calls Initialize itself so the base visual is set up without an outside caller.
        Initialize();
    }

    public override void Shoot()
	{
		base.Shoot();
    }

    public override void Deactivate(bool hardReset = false)
    {
        base.Deactivate();
    }
}
