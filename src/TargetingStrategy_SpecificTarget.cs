using Bolt.LagCompensation;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks one tank and keeps it; the range check applies only while no target is held.
/// </summary>
[CreateAssetMenu(fileName = "TargetingStrategy_SpecificTarget", menuName = "Scriptable Object/AI/TargetingStrategy_SpecificTarget", order = 1)]
public class TargetingStrategy_SpecificTarget : AITargetingStrategy
{
	[Tooltip("Range of detecting target. Ignores range after detecting target.")]
	[SerializeField] private float detectionRange = 10;
	/// <summary>
	/// Not read by any code here.
	/// </summary>
	[SerializeField] private IntVariable seed;
	[SerializeField] private LayermaskVariable collisionMask;

	private int currentTargetedPlayer;
	private float timer;

	/// <summary>
	/// Indices already chosen, used to avoid picking the same player twice in a row of choices.
	/// </summary>
	private List<int> prevTargets = new List<int>();

	/// <summary>
	/// Seconds between detection checks.
	/// </summary>
	float detectionInterval = 0.5f;


    public override void Init()
    {
       
    }

    public override Transform GetTarget(Transform transform)
	{
		timer += Time.deltaTime;

		// Searches only when there is no target, so once set, the target persists until cleared
		// elsewhere.
		if(timer >= detectionInterval)
		{
			if(target == null)
			{
				timer = 0;
				target = CheckForTarget(transform.position);
			}
		}
		return target;
	}

	private Transform CheckForTarget(Vector3 position)
    {
		// Bolt's lag-compensated overlap, returning hit box bodies within detectionRange.
		BoltPhysicsHits hits = BoltNetwork.OverlapSphereAll(position, detectionRange);
		if (hits.count >= 1)
		{
			if (target == null)
			{
				for (int i = 0; i < hits.count; i++)
				{
					Transform objecT = hits[i].body.transform;
					//Raycast in direction of object
					RaycastHit colliderInfo;
					// The first body with no obstacle along the ray becomes the target.
					if (!Physics.Raycast(new Ray(position, (objecT.position - position).normalized), out colliderInfo, detectionRange, (int)collisionMask.Variable))
					{
						return objecT;
					}
				}
			}
			//already has a target
			else
			{
				RaycastHit colliderInfo;
				if (Physics.Raycast(new Ray(position, (target.position - position).normalized), out colliderInfo, detectionRange, (int)collisionMask.Variable))
				{
					return null;
				}
				else
				{
					bool targetStillWithinReach = true;
					for (int i = 0; i < hits.count; i++)
					{
						Transform objecT = hits[i].body.transform;
						if (objecT == target)
						{
							targetStillWithinReach = false;
						}
					}

					if (targetStillWithinReach)
					{
						return null;
					}
					else
					{
						return target;
					}
				}
			}
		}

		return null;
	}

	public override void ChooseTarget()
    {
		if (IsTanksActive())
		{
			// After 60 draws the first active tank drawn is taken, so the loop ends once every index is
			// in prevTargets.
			float timeOutDuration = 60;
			float timeOutCounter = 0;

			//Flow: Check prevTarget
			int targetPlayerIndex = Random.Range(0, tanks.Variable.Count);
			// Redraws while the index is already in prevTargets or its tank is inactive; after the cap
			// a repeated index is accepted if its tank is active.
			while (prevTargets.Contains(targetPlayerIndex) || !IsTankActive(targetPlayerIndex))
			{
				targetPlayerIndex = Random.Range(0, tanks.Variable.Count);
				timeOutCounter++;
				if (timeOutCounter >= timeOutDuration && IsTankActive(targetPlayerIndex))
				{
					break;
				}
			}
			currentTargetedPlayer = targetPlayerIndex;

			//store previous target and prevent that player from being targeted again until all have had a chance

			prevTargets.Add(currentTargetedPlayer);

			// Player index is cast straight to Players, so index order must match that enum.
			target = tanks.GetTank((Players)currentTargetedPlayer).Tank.transform;
		}
	}

	/// <summary>
	/// True if at least one tank in the list is active in the hierarchy.
	/// </summary>
	private bool IsTanksActive()
	{
		bool isActive = false;
		for (int i = 0; i < tanks.Variable.Count; i++)
		{
			if (IsTankActive(i))
			{
				isActive = true;
			}
		}
		return isActive;
	}

	private bool IsTankActive(int index)
	{
		return tanks.GetTank((Players)index).Tank.gameObject.activeInHierarchy;
	}

	public override void Visual(Transform transform)
    {
		Gizmos.color = Color.red;
		if (target != null)
		{
			Gizmos.DrawLine(transform.position, target.position);
		}
	}
}
