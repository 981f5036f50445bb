/*
 * Follows a target along the trail it leaves. Move with a target records the target's position at
 * y 0 as a waypoint, and the one-argument Move walks the waypoints in order at moveSpeed. A new
 * target or Init clears the trail, which lives on the asset and so is shared by every user of the
 * same asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MovementStrategy_CopyPosition", menuName = "Scriptable Object/AI/MovementStrategy_CopyPosition", order = 1)]
public class MovementStrategy_CopyPosition : AIMovementStrategy
{
	private Transform lastTarget;
    private List<Vector3> positionsToFollow = new List<Vector3>();

    public override void Init(Vector3 position)
	{
		positionsToFollow.Clear();
	}

	public override Vector3 Move(Vector3 position, Transform target, float acceleration)
	{
		if(lastTarget != null && lastTarget != target)
		{
			positionsToFollow.Clear();
		}
		lastTarget = target;

		Vector3 targetPos = new Vector3(target.position.x, 0, target.position.z);
		// A point is added only when it lies at least 0.5 units from the last one, so a still
		// target adds nothing. An empty trail always takes the point.
		if (positionsToFollow.Count > 0 && Vector3.Distance(targetPos, positionsToFollow[positionsToFollow.Count - 1]) >= 0.5f)
		{
			positionsToFollow.Add(targetPos);
		}
		else if(positionsToFollow.Count <= 0)
		{
			positionsToFollow.Add(targetPos);
		}

		return Move(position);
	}

	/// <summary>
	/// Walks the trail left so far; with none left it stays where it is.
	/// </summary>
	public override Vector3 Move(Vector3 position)
	{
		if (positionsToFollow.Count == 0)
		{
			return position;
		}
		Vector3 pos = Vector3.MoveTowards(position, positionsToFollow[0], Time.deltaTime * moveSpeed);
		// MoveTowards lands exactly on the waypoint when it is within one step, so equality holds
		// and the reached point is dropped.
		if(pos == positionsToFollow[0])
		{
			positionsToFollow.RemoveAt(0);
		}
		return pos;
	}

    public override void Visual(Transform transform)
    {
        Gizmos.color = Color.red;
        for (int i = 0; i < positionsToFollow.Count; i++)
		{
			if(i < positionsToFollow.Count - 1)
                Gizmos.DrawLine(positionsToFollow[i], positionsToFollow[i + 1]);
        }
    }
}
