// Stand-in for the A* Pathfinding Project: no graphs; a path is the straight line from start to end, delivered on the next frame.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour
{
    // Straight-line paths need no graph, so there is nothing to scan.
    public void Scan(NavGraph[] graphsToScan)
    {
    }
}

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class NavGraph
    {
    }

    public class Path
    {
        /// <summary>
        /// Nothing here ever sets error, so every delivered path reads as found; the real library
        /// sets it when a search fails.
        /// </summary>
        public bool error;
        public List<Vector3> vectorPath = new List<Vector3>();

        internal Vector3 startPoint;
        internal Vector3 endPoint;

        internal virtual void Calculate()
        {
            vectorPath.Clear();
            vectorPath.Add(startPoint);
            vectorPath.Add(endPoint);
        }
    }

    // A* lengths are in cost units, 1000 to a world unit.
    public class RandomPath : Path
    {
        public int spread;
        public Vector3 aim;
        public float aimStrength;

        private int searchLength;

        public static RandomPath Construct(Vector3 start, int length)
        {
            return new RandomPath { startPoint = start, searchLength = length };
        }

        internal override void Calculate()
        {
            Vector3 randomDirection = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward;
            Vector3 toAim = aim - startPoint;
            toAim.y = 0f;
            Vector3 direction = Vector3.Lerp(randomDirection, toAim.normalized, aimStrength).normalized;
            // The end lies (searchLength plus 0 to spread-1)/1000 units from the start in a
            // straight line: length 5000 and spread 2000 give 5 to just under 7 units.
            endPoint = startPoint + direction * ((searchLength + Random.Range(0, spread)) / 1000f);
            base.Calculate();
        }
    }

    public class Seeker : MonoBehaviour
    {
        private static readonly List<Seeker> waiting = new List<Seeker>();

        private Path pending;
        private OnPathDelegate pendingCallback;

        static Seeker()
        {
            EngineLoop.BeforeUpdate += Deliver;
            EngineLoop.Resetting += waiting.Clear;
        }

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            return StartPath(new Path { startPoint = start, endPoint = end }, callback);
        }

        // A newer request replaces one not yet delivered.
        public Path StartPath(Path p, OnPathDelegate callback)
        {
            pending = p;
            pendingCallback = callback;
            if (!waiting.Contains(this))
            {
                waiting.Add(this);
            }
            return p;
        }

        private static void Deliver()
        {
            Seeker[] due = waiting.ToArray();
            waiting.Clear();
            foreach (Seeker seeker in due)
            {
                if (seeker == null)
                {
                    continue;
                }
                Path p = seeker.pending;
                seeker.pending = null;
                p.Calculate();
                try
                {
                    seeker.pendingCallback?.Invoke(p);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
