/// <summary>
/// Base damage strategy: Initialize stores the tank, and Damage is an empty hook for subclasses.
/// </summary>
public class TankDamageStrategy
{
    protected TankBehaviour tankBehaviour;
    public Damage lastDamage;

    public System.Action<Damage> OnDamageTaken;

    public void Initialize(TankBehaviour tank)
    {
        tankBehaviour = tank;
    }

    public virtual void Damage(Damage damage)
    {
    }
}
