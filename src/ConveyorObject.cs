/*
 * Moves one rigidbody along conveyor segments. Normally Move pushes it along the target
 * transform's forward axis. While transition is set, it steers toward the target position plus
 * transitionPoint until it arrives or its approach direction shifts. SetTransitionPoint must run
 * before SetNewTarget, because SetNewTarget reads transitionPoint. The position is written only
 * when there is no tank, when the local peer controls or owns the tank, or on the server.
 */
using UnityEngine;

[System.Serializable]
public class ConveyorObject
{
    public Rigidbody rigidbody;
    public Transform target;
    public Vector3 offset;
    public float singleOffset = 0.0f;
    public Vector3 transitionPoint;
    private float transitionDotProduct;

    public bool transition;

    public ConveyorSegment controller;
    public ConveyorSegment nextController;
    public ConveyorSegment prevController;

    private Transform lastTransform;

    private Vector3 newPos;
    private Vector3 from;
    private Vector3 to;

    public BoltEntity tank;

    public ConveyorObject(Rigidbody rbody, Transform transform)
    {
        this.rigidbody = rbody;
        this.target = transform;
        controller = null;
        transition = false;
    }

    public void SetTransitionPoint(Vector3 pos)
    {
        transitionPoint = pos;
    }

    public void SetNewTarget(Transform t)
    {
        target = t;
        from = rigidbody.position;
        from.y = 0.0f;
        to = target.position + transitionPoint;
        to.y = 0.0f;
        // Records the flattened approach angle at the moment of retargeting; Move ends the
        // transition once the current value drifts more than 0.1 from it. nextController must
        // already be set.
        transitionDotProduct = Vector3.Dot((nextController.transform.forward - to).normalized, (to - from).normalized);
    }

    public void Move(float speed)
    {
        TanknarokProfiler.BeginSample("ConveyorSegment.Move() - sample");
        if (target != null
            && rigidbody != null)
        {
            if (transition)
            {
                // Step length is speed times the fixed timestep, e.g. 4 × 0.02 = 0.08 units per
                // physics step.
                newPos = Vector3.MoveTowards(rigidbody.position, target.position + transitionPoint, Time.fixedDeltaTime * speed); ;
                if (tank != null 
                    && (tank.IsControllerOrOwner 
                        || BoltNetwork.IsServer))
                {
                    rigidbody.MovePosition(newPos);
                }
                else if (tank == null)
                {
                    rigidbody.MovePosition(newPos);
                }

                from = rigidbody.position;
                from.y = 0.0f;
                to = target.position + transitionPoint;
                to.y = 0.0f;
                if (Mathf.Abs(Vector3.Dot((nextController.transform.forward - to).normalized, (to - from).normalized) - transitionDotProduct) > 0.1f)
                    transition = false;

                // Arrival is tested on the XZ plane only, and ending the transition snaps the body
                // straight to the target point whatever the tank ownership.
                if (Vector3.Distance(from, to) <= 0.1f)
                {
                    transition = false;
                    rigidbody.MovePosition(target.position + transitionPoint);
                }
            }
            else
            {
                // Aiming at a point one unit ahead caps each step at one unit, however high speed
                // is.
                newPos = Vector3.MoveTowards(rigidbody.position, rigidbody.position + target.forward, Time.fixedDeltaTime * speed);
                if (tank != null
                    && (tank.IsControllerOrOwner || BoltNetwork.IsServer))
                {
                    
                    rigidbody.MovePosition(newPos);
                }
                else if (tank == null)
                {
                    rigidbody.MovePosition(newPos);
                }
            }
        }
        TanknarokProfiler.EndSample();
    }
}
