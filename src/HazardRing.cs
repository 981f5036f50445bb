/*
 * Tracks a ring of connections with one active flag per connection and a timer that the caller
 * advances through UpdateTimer. Activate and Deactivate set every flag, CheckSegments clears the
 * flag of each dead connection, and UpdateActiveSegments destroys the line of each connection
 * whose flag is false.
 */
using System.Collections.Generic;
using UnityEngine;

public class HazardRing
{
    public List<RingConnection> connections;
    public List<bool> activeSegments;
    public bool active;
    public float timer;

    public HazardRing(List<RingConnection> connections)
    {
        this.connections = connections;
        // Built with one flag per connection; the loops index both lists in step, so they must
        // keep the same length.
        activeSegments = new List<bool>();

        foreach(var c in this.connections)
        {
            activeSegments.Add(false);
        }

        active = false;
        timer = 0;
    }

    public void Activate()
    {
        timer = 0;
        active = true;
        for(int i = 0; i < activeSegments.Count; i++)
        {
            activeSegments[i] = true;
        }
    }

    public void UpdateTimer()
    {
        timer += Time.deltaTime;
    }

    public void Deactivate()
    {
        active = false;
        for (int i = 0; i < activeSegments.Count; i++)
        {
            activeSegments[i] = false;
        }
    }

    public List<bool> GetActiveSegments()
    {
        // Returns the list itself, so a caller's edits change the ring's flags.
        return activeSegments;
    }

    public void CheckSegments()
    {
        for(int i = 0; i < connections.Count; i++)
        {
           activeSegments[i] = connections[i].IsDead() ? false : true;
        }
    }
    public void UpdateActiveSegments()
    {
        for (int i = 0; i < connections.Count; i++)
        {
            if (!activeSegments[i])
            {
                connections[i].DestroyLine(false);
            }
        }
    }
}
