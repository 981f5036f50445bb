/*
 * Keeps a shield in step with the tank visual, initializing, activating and deactivating it right
 * after the base class does each step.
 */
using UnityEngine;

public class TV_Shield : TankVisual
{
    [Header("Shield spesific")]
    [SerializeField] private Shield shield;

    public override void Initialize()
    {
        base.Initialize();
        shield.Initialize();
    }

    public override void Activate()
    {
        base.Activate();
        shield.Activate();
    }

    public override void Deactivate(bool hardReset = false)
    {
        base.Deactivate(hardReset);
        shield.Deactivate();
    }
}
