/*
 * Moves every child of pathingObjectParent around a closed loop formed by the children of
 * waypointParent, at a constant speed. InitPillars collects the waypoints, stores the vector from
 * each waypoint to the next with the last wrapping to the first, and gives each pillar a starting
 * target based on its nearest waypoint. A coroutine then steps all pillars once per frame and
 * restarts itself, advancing a pillar's target when it arrives. Activate and Deactivate start or
 * stop that movement along with the children's RotateForever components; under Bolt, setup waits
 * about two seconds and only an offline or server instance starts moving afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MovingSpikePillar : Saveable_Entity
{
    public bool independent = true; // flag for testing purposes

    [System.Serializable]
    public class PathingObject
    {
        public Transform obj; // pillar object
        public int index; // index from loop
        public int waypointIndex; // stores the index of the waypoint currently heading towards (individual)
    }
    [SerializeField]
    List<PathingObject> pathingObjects = new List<PathingObject>();

    [SerializeField]
    private Transform pathingObjectParent; // the whole parent for the pillars
    [SerializeField]
    private Transform waypointParent; // the parent for the waypoints
    [SerializeField]
    List<Transform> wayPoints = new List<Transform>(); // list of the waypoints from parent
    /// <summary>
    /// Entry i is wayPoints[i+1] - wayPoints[i], with the last entry pointing back to wayPoints[0].
    /// </summary>
    List<Vector3> directionalVectors = new List<Vector3>(); // the vectors between the waypoints

    public float speed = 5f;

    System.Collections.IEnumerator Delay()
    {
        float latency = 0f;

        if (BoltNetwork.IsClient)
        {
            // Half the server ping is subtracted from the two-second wait, with the absolute value
            // keeping it non-negative.
            latency = BoltNetwork.Server.PingNetwork / 2;
        }

        if (BoltNetwork.IsClient)
        {
            yield return new WaitForSeconds(Mathf.Abs(2f - latency));
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        InitPillars();
    }

    public override void Activate()
    {
        // Stopping first keeps a repeated Activate from running two movement chains, which would
        // double the step each frame.
        StopAllCoroutines();
        foreach (var item in GetComponentsInChildren<RotateForever>())
        {
            item.enabled = true;
        }

        StartCoroutine(MoveToNextWaypoint());
    }

    public override void Deactivate()
    {
        StopAllCoroutines();
        foreach (var item in GetComponentsInChildren<RotateForever>())
        {
            item.enabled = false;
        }
    }

    private void Start()
    {
        if (!BoltNetwork.IsRunning)
        {
            InitPillars();
        }
        else
        {
            StartCoroutine(Delay());
        }
    }

    void InitPillars()
    {
        if(waypointParent == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HAZARD))
            {
                Debug.LogError("Moving spike pillars -> <color=red>Waypoint parent is not assigned!</color>");
            }
        }
        else if (waypointParent.childCount > 0)
        {
            for (int i = 0; i < waypointParent.childCount; i++)
            {
                wayPoints.Add(waypointParent.GetChild(i));
            }
        }

        // With waypoints A, B, C this stores A→B, B→C and C→A.
        for (int i = 0; i < waypointParent.childCount; i++)
        {
            int nextIndex;
            if (i == waypointParent.childCount - 1)
            {
                nextIndex = 0;
            }
            else
            {
                nextIndex = i + 1;
            }

            var vector = wayPoints[nextIndex].position - wayPoints[i].position;
            directionalVectors.Add(vector);
        }

        // Debug only: at waypoint i it draws the vector stored for waypoint i-1, wrapping, e.g.
        // with 3 waypoints waypoint 0 gets vector 2.
        int tempCounter = wayPoints.Count - 1;
        for (int i = 0; i < wayPoints.Count; i++)
        {
            if (tempCounter >= wayPoints.Count)
            {
                tempCounter = 0;
            }

            Debug.DrawRay(wayPoints[i].position, directionalVectors[tempCounter], Color.magenta);

            tempCounter += 1;
        }

        for (int i = 0; i < pathingObjectParent.childCount; i++)
        {
            PathingObject pObj = new PathingObject();
            pObj.obj = pathingObjectParent.GetChild(i);
            pObj.index = i;
            // The target index is worked out once here; afterwards only FindNewWaypoint changes
            // it.
            pObj.waypointIndex = FindStartingWaypoint(pObj.obj.position);
            pathingObjects.Add(pObj);
        }
        
        // && binds before ||, so this reads as independent and either offline or server.
        if(independent && !BoltNetwork.IsRunning || independent && BoltNetwork.IsServer)
        StartCoroutine(MoveToNextWaypoint());
        else
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Returns the index of the closest waypoint, the first one on a tie; with no waypoints Linq's
    /// Min throws InvalidOperationException.
    /// </summary>
    int FindNearestWaypoints(Vector3 pos)
    {
        List<float> distances = new List<float>();

        // add the distances between obj <-> waypoint to the list
        foreach (var waypoint in wayPoints)
        {
            distances.Add((waypoint.position - pos).magnitude);
        }

        // find which waypoint has the shortest distance
        return distances.IndexOf(distances.Min());
    }

    int FindStartingWaypoint(Vector3 pos)
    {
        int startingIndex = 0;

        int nearestWaypoint = FindNearestWaypoints(pos);

        for (int i = 0; i < directionalVectors.Count; i++)
        {
            Debug.DrawLine(pos, wayPoints[nearestWaypoint].position, Color.red);
        }

        // The sign of this dot equals that of (nearest - pos)·d, where d runs from the nearest
        // waypoint to the next. With waypoints at x=0 and x=10, a pillar at x=-2 gives +20 and
        // heads to waypoint 0, while one at x=2 gives -20 and heads to waypoint 1.
        if (Vector3.Dot(Vector3.Project(wayPoints[nearestWaypoint].position - pos, directionalVectors[nearestWaypoint]), directionalVectors[nearestWaypoint]) >= 0)
        {
            startingIndex = nearestWaypoint;
        }
        else
        {
            if (nearestWaypoint + 1 <= wayPoints.Count - 1)
            {
                startingIndex = nearestWaypoint + 1;
            }
            else
            {
                // Wraps past the last waypoint back to the first.
                startingIndex = 0;
            }
        }

        return startingIndex;
    }

    /// <summary>
    /// Each run moves every pillar one frame's step, yields a frame, then starts a fresh copy of
    /// itself; StopAllCoroutines ends the chain.
    /// </summary>
    System.Collections.IEnumerator MoveToNextWaypoint()
    {
        // pathingObjects is indexed by child position, so it must match the children the list was
        // built from.
        for (int i = 0; i < pathingObjectParent.childCount; i++)
        {
            // traverse the obj in the loop
            pathingObjects[i].obj.position = Vector3.MoveTowards(pathingObjects[i].obj.position, wayPoints[pathingObjects[i].waypointIndex].position, Time.deltaTime * speed);
            
            

            // MoveTowards lands exactly on the target once it is within one step, and Unity's
            // Vector3 equality is approximate, so arrival is detected.
            if(pathingObjects[i].obj.position == wayPoints[pathingObjects[i].waypointIndex].position)
            {
                pathingObjects[i].waypointIndex = FindNewWaypoint(pathingObjects[i].waypointIndex);
            }
        }

        yield return null;

        StartCoroutine(MoveToNextWaypoint());
    }

    /// <summary>
    /// Advances to the next waypoint, wrapping from the last to 0, e.g. with 3 waypoints 2 becomes
    /// 0.
    /// </summary>
    int FindNewWaypoint(int indexIn)
    {
        int index = indexIn;
        index += 1;

        if(index >= wayPoints.Count)
        {
            index = 0;
        }

        return index;
    }

    /// <summary>
    /// Editor gizmo that draws the loop, including the closing segment from the last waypoint to
    /// the first.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        for (int i = 0; i < wayPoints.Count; i++)
        {
            if(i+1 >= wayPoints.Count)
            {
                Gizmos.DrawLine(wayPoints[i].position, wayPoints[0].position);
            }
            else
            {
                Gizmos.DrawLine(wayPoints[i].position, wayPoints[i+1].position);
            }
        }
    }
}
