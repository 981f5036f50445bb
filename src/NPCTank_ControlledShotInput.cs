/*
 * Steers an AI-controlled shot toward the nearest living target, either straight at it or along a
 * pathfinding route. Initialize stores the shot and, when the shot requires pathfinding, adds a
 * Seeker to its object. UpdateBehaviour refreshes the target every fifth rendered frame and, with
 * pathfinding, follows the waypoints. The result is written to TravelDirection, and Steer forwards
 * a final aim to the shot.
 */
using Bolt;
using UnityEngine;
using Pathfinding;

public class NPCTank_ControlledShotInput
{
    public Vector3 TravelDirection { set; get; } = Vector3.forward;

    ControllableShot controlledShot;
    Seeker pathSeeker;
    Path path;
    /// <summary>
    /// A waypoint counts as reached within this distance.
    /// </summary>
    float nextWaypointDistance = 3;
    int currentWaypoint;
    bool active;
    bool usePathfinding;

    public ControllableShot GetControlledShot
    {
        get
        {
            return controlledShot;
        }
    }

    public void Initialize(ControllableShot controlledShot)
    {
        this.controlledShot = controlledShot;
        
        usePathfinding = controlledShot.PathfindingRequiredForAI;

        if (usePathfinding)
        {
            pathSeeker = controlledShot.gameObject.AddComponent<Seeker>();
        }

        active = true;
    }

    public void DeInitialize()
    {
        controlledShot = null;
        pathSeeker = null;
        active = false;
    }

    public void UpdatePath(NPCTank_TargetCollection targetCollection)
    {
        CalculatePath(targetCollection);
    }

    /// <summary>
    /// Path requests go out every fifth rendered frame; waypoints are still followed every call.
    /// </summary>
    public void UpdateBehaviour(NPCTank_TargetCollection targetCollection)
    {
        if (Time.renderedFrameCount % 5 == 0)
        {
            UpdatePath(targetCollection);
        }
        if (usePathfinding)
        {
            TraversePath();
        }
    }

    public void Steer(Vector3 finalAim)
    {
        
        if (controlledShot != null)
        {
            controlledShot.UpdateRightJoy(finalAim);
            controlledShot.UpdateControllableShot();
        }
    }

    /// <summary>
    /// Skips every waypoint already within reach in one call. At the final waypoint the direction
    /// shrinks by sqrt(distance / 3); for example, 0.75 units away gives sqrt(0.25) = 0.5.
    /// Elsewhere its length is 1.
    /// </summary>
    private void TraversePath()
    {

        if (path == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.NPC))
                Debug.Log("No path to follow in Controlled Missile");
            return;
        }

        float distance;
        bool endOfPath = false;

        // direction to next waypoint
        while (true)
        {
            distance = Vector3.Distance(controlledShot.transform.position, path.vectorPath[currentWaypoint]);
            if (distance < nextWaypointDistance)
            {
                if (currentWaypoint + 1 < path.vectorPath.Count)
                {
                    currentWaypoint++;
                    continue;
                }
                else
                {
                    endOfPath = true;
                    break;
                }
            }

            break;
        }

        float distanceMultiplyer = endOfPath ? Mathf.Sqrt(distance / nextWaypointDistance) : 1f;

        TravelDirection = (path.vectorPath[currentWaypoint] - controlledShot.transform.position).normalized * distanceMultiplyer;
    }

    /// <summary>
    /// Picks the first living target in the distance-sorted list and stops there. Path requests
    /// finish asynchronously in PathCalculationComplete; without pathfinding, the direction is set
    /// at once.
    /// </summary>
    private void CalculatePath(NPCTank_TargetCollection targetCollection)
    {
        foreach (Players playerNr in targetCollection.playersSortedByDistance)
        {
            NPCTank_TargetCollection.TargetInfo targetInfo;

            if (targetCollection.GetTargetNonAlloc(playerNr, out targetInfo))
            {
                if (targetInfo.alive)
                {
                    if (usePathfinding)
                    {
                        pathSeeker.StartPath(controlledShot.transform.position, targetInfo.target.position, PathCalculationComplete);
                    }
                    else
                    {
                        TravelDirection = (targetInfo.target.position - controlledShot.transform.position).normalized;
                    }

                    return;
                }
            }
        }
    }

    private void PathCalculationComplete(Path p)
    {
        // Failed paths are ignored, so the previous path, if any, stays in use. A new path
        // restarts at waypoint 0.
        if (!p.error)
        {
            path = p;
            currentWaypoint = 0;
        }

    }
}
