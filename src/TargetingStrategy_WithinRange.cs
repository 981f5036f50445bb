/*
 * Line-of-sight targeting on a timer. GetTarget rescans every updateInterval seconds and otherwise
 * returns the cached target. A scan takes bodies inside Bolt's overlap sphere of detectionRange.
 * It accepts one only if three rays, from the center and one unit to each side along
 * transform.right, all reach it without hitting collisionMask. A held target is kept while visible
 * and inside the sphere. Otherwise it is cleared and a new search runs.
 */
using Bolt.LagCompensation;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "TargetingStrategy_WithinRange", menuName = "Scriptable Object/AI/TargetingStrategy_WithinRange", order = 1)]
public class TargetingStrategy_WithinRange : AITargetingStrategy
{
	[SerializeField] private float updateInterval = 0.5f;
	[SerializeField] private float detectionRange = 6;
	private float timer;

	[SerializeField] private LayermaskVariable collisionMask;

	public override void Init()
	{
		timer = 0;
	}

	public override Transform GetTarget(Transform transform)
	{
		timer += Time.deltaTime;

		if (timer >= updateInterval)
		{
			timer = 0;
			// The scan result always replaces target, so a scan that finds nothing drops the
			// current target.
			target = CheckForTarget(transform);
		}
		return target;
	}

	private Transform CheckForTarget(Transform transform)
    {
		Vector3 position = transform.position;
		BoltPhysicsHits hits = BoltNetwork.OverlapSphereAll(position, detectionRange);
		if (hits.count >= 1)
		{
			if (target == null)
			{
				for (int i = 0; i < hits.count; i++)
				{
					Transform objecT = hits[i].body.transform;
					bool hasHit = false;

					Ray[] rays = {
						new Ray(position, (objecT.position - position).normalized),
						new Ray(position + transform.right, (objecT.position - position).normalized),
						new Ray(position - transform.right, (objecT.position - position).normalized)
					};

					RaycastHit colliderInfo;
					
					// Rays stop at the object's distance, so colliders behind it are not counted
					// as blockers.
					float distance = Vector3.Distance(objecT.position, position);
					for(int j = 0; j < rays.Length; j++)
					{
						if (Physics.Raycast(rays[j], out colliderInfo, distance, (int)collisionMask.Variable))
						{
							hasHit = true;
						}
					}

					if (!hasHit)
					{
						return objecT;
					}
				}
			}
			//already has a target
			else
			{
				Ray[] rays = {
						new Ray(position, (target.position - position).normalized),
						new Ray(position + transform.right, (target.position - position).normalized),
						new Ray(position - transform.right, (target.position - position).normalized)
					};
				RaycastHit colliderInfo;
				float distance = Vector3.Distance(target.position, position);

				for (int j = 0; j < rays.Length; j++)
				{
					if (Physics.Raycast(rays[j], out colliderInfo, distance, (int)collisionMask.Variable))
					{
						target = null;
						// Clearing target first sends the recursive call into the search branch,
						// which does not recurse again.
						return CheckForTarget(transform);
					}
				}
				
				// This stays true only when the target is absent from the hits, meaning it has
				// left the sphere.
				var targetStillWithinReach = true;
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
					target = null;
					return CheckForTarget(transform);
				}
				else
				{
					return target;
				}
			}
		}

		return null;
	}

	public override void ChooseTarget()
	{
		base.ChooseTarget();
	}

	public override void Visual(Transform transform)
	{
		// Editor gizmos show the detection sphere and, when there is a target, the three sight
		// rays.
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, detectionRange);
		if (target != null)
		{
			Gizmos.DrawLine(transform.position, target.position);
			Gizmos.DrawLine(transform.position + transform.right, target.position);
			Gizmos.DrawLine(transform.position - transform.right, target.position);
		}
	}
}
