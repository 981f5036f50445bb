using UnityEngine;

public class TankDamageStrategy_None : TankDamageStrategy
{
    //Use this class to turn off any kind of damage emitted from Items (Example: Black Holes/ Deadly Clouds)
    public override void Damage(Damage damage)
    {
        // Every damage type is ignored here; it only logs when general logging is active.
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL)) Debug.Log("Damage strategy is NONE");
    }
}
