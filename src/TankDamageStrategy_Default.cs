public class TankDamageStrategy_Default : TankDamageStrategy
{
    //Use this to apply the effect to other tank or player
    public override void Damage(Damage damage)
    {
        lastDamage = damage;

        switch (damage.damageType)
        {
            case global::Damage.DamageType.HITPOINT:

                // Keep the pre-hit health so both old and new values are available after the
                // change.
                tankBehaviour.OldHealth = tankBehaviour.TankProperties.Health;
                // The cast truncates fractional hit points, so 2.7 removes 2.
                tankBehaviour.ChangeHealth((int)damage.HitPoints);
				tankBehaviour.OnDamageTaken?.Invoke(damage);

                // Destruction runs after the damage callback, so listeners still see the final
                // hit.
                if (tankBehaviour.CheckHealth())
                {
                    tankBehaviour.DestroyActor(false);
                }

                break;

            case global::Damage.DamageType.STUN:

                tankBehaviour.Stun(damage.HitPoints);
                break;

            default:
                //	this kind of Damage is not implemented yet
                break;
        }
    }
}
