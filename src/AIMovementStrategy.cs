/*
 * Base asset for AI movement whose methods do nothing by default. Each Move overload returns
 * Vector3.zero until a subclass overrides it.
 */
using UnityEngine;

public class AIMovementStrategy : ScriptableObject
{
	[SerializeField] protected float moveSpeed = 30;

	public virtual void Init(Vector3 position)
	{

	}

	public virtual Vector3 Move(Transform transform, Transform target)
	{
		return new Vector3();
	}

	public virtual Vector3 Move(Vector3 position, Transform target, float acceleration = 1)
	{
		return new Vector3();
	}

	public virtual Vector3 Move(Vector3 position)
	{
		return new Vector3();
	}

	public virtual void Visual(Transform transform)
	{
		
	}

}
