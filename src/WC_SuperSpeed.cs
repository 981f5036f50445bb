using UnityEngine;

/// <summary>
/// Speed buff: while active the tank's target speed is raised by speedMultiplier. Shoot runs every
/// frame of the buff and fires the boost visuals through OnShoot.
/// </summary>
public class WC_SuperSpeed : Weapon
{
    [Header("Super Speed Spesific")]
    [SerializeField] private float speedMultiplier = 1.5f;

    private float originalSpeed;

    public override void Activate()
    {
        if (!Active)
        {
            originalSpeed = tankBehaviour.TankProperties.TargetMovementSpeed;
            tankBehaviour.TankProperties.TargetMovementSpeed = originalSpeed * speedMultiplier;
        }

        base.Activate();
    }

    public override void Deactivate(bool force = false)
    {
        if (Active)
        {
            tankBehaviour.TankProperties.TargetMovementSpeed = originalSpeed;
        }

        base.Deactivate(force);
    }
}
