/*
 * Base asset for AI targeting that holds a tank list and the current target. GetTarget returns
 * null, and the other methods do nothing unless overridden.
 */
using UnityEngine;

public class AITargetingStrategy : ScriptableObject
{
    [SerializeField] protected TankPropertiesList tanks;
    protected Transform target;

    public virtual void Init()
	{

	}

    public virtual Transform GetTarget(Transform transform)
	{
       return null;
	}

    public virtual void ChooseTarget()
    {

    }

    public virtual void Visual(Transform transform)
    {

    }
}
