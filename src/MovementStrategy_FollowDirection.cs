/*
 * Chase movement. With a target, it steps straight at it at moveSpeed times acceleration and
 * stores the target's position. Without one, it walks toward that last-seen point.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MovementStrategy_FollowDirection", menuName = "Scriptable Object/AI/MovementStrategy_FollowDirection", order = 1)]
public class MovementStrategy_FollowDirection : AIMovementStrategy
{
	private Vector3 targetLastSeen = Vector3.zero;

	public override void Init(Vector3 position)
	{
		targetLastSeen = position;
		base.Init(position);
	}

	public override Vector3 Move(Vector3 position, Transform target, float acceleration)
	{
		targetLastSeen = target.position;

		Vector3 direction = (target.position - position).normalized;
		return Time.deltaTime * (moveSpeed * acceleration) * direction + position;
	}

	public override Vector3 Move(Vector3 position)
	{
		if (Vector3.Distance(targetLastSeen, position) > 0.2f)
		{
			// Adds the unit direction to position to get a point one unit ahead. MoveTowards then
			// aims at that point with y set to 0, and movement stops within 0.2 units.
			Vector3 direction = (targetLastSeen - position).normalized + position;
			return Vector3.MoveTowards(position, new Vector3(direction.x, 0, direction.z), Time.deltaTime * moveSpeed);
		}

		return position;
	}

    public override void Visual(Transform transform)
    {
        
    }
}
