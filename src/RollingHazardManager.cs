/*
 * Spawns pooled hazard objects at seeded random points inside a rectangle around the manager and
 * slides each in a straight line along the manager's forward axis. HazardObject holds one pooled
 * instance and its 0–1 progress. The currentObjects list keeps the live ones in spawn order, and
 * its indices are shared over the network through OnSpawnObject and OnDespawnObject so peers can
 * mirror spawns and removals. Positions come from re-seeding Unity's random generator with an
 * incrementing seed, so peers starting from the same seed draw the same points. Offline, spawning
 * starts at once. Under Bolt, only the server spawns, after a delay.
 */
using Bolt;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a pooled instance with its straight-line path. Progress advances by 0.1 per second, so
/// every path takes ten seconds regardless of its length.
/// </summary>
public class HazardObject
{
    private GameObject spawnedObject;
    // Value between 0-1 depending on progress
    private float distanceTraveled;
    private Vector3 originPosition;
    private Vector3 endPosition;

    public HazardObject(GameObject gameObject)
    {
        spawnedObject = gameObject;
        distanceTraveled = 0;
    }

    public GameObject SpawnedObject
    {
        get => spawnedObject;
        set => spawnedObject = value;
    }

    public float DistanceTraveled
    {
        get => distanceTraveled;
        set => distanceTraveled = value;
    }

    public Vector3 OriginPosition
    {
        get => originPosition;
        set => originPosition = value;
    }

    public Vector3 EndPosition
    {
        get => endPosition;
        set => endPosition = value;
    } 

    public void MoveObject()
    {
        if (spawnedObject == null) return;

        // Example: at 60 fps each frame adds about 0.00167. After ten seconds progress reaches 1,
        // and Lerp holds the object at endPosition.
        distanceTraveled += Time.deltaTime * 0.1f;
        spawnedObject.transform.position = Vector3.Lerp(originPosition, endPosition, distanceTraveled);
    }
}

public class RollingHazardManager : Saveable_Entity
{
    // Set up 

    [Header("Saved Settings")]
    public double distanceToTravel = 70;
    /// <summary>
    /// Seconds between spawns, applied after each spawn.
    /// </summary>
    public double spawnInterval = 0.8f;

    [Header("Entity Seed")]
    [SerializeField]
    private IntVariable seed;

    [Header("Other Settings")]
    [SerializeField]
    private GameObject objectPrefab;
    // Minimal spacing between two Objects
    public double spawnSpacing;
    /// <summary>
    /// Half-extents of the spawn rectangle along the right (x) and forward (z) axes. The y value is
    /// not used.
    /// </summary>
    public Vector3 bounds;

    [Header("Pool")]
    [SerializeField]
    private int poolCount;
    [SerializeField]
    private Transform poolParent;

    [Header("Object List")]
    [SerializeField]
    private GameObjectRuntimeSet objectList;

    //The objects currently spawned
    private List<HazardObject> currentObjects;

    private Vector3 spawnPoint;
    private Vector3 originPos;
    /// <summary>
    /// Starts at the zero vector, so the first draw must also lie at least spawnSpacing from the
    /// world origin.
    /// </summary>
    private Vector3 lastSpawn;
    private Vector3[] corners;
    /// <summary>
    /// Set in Start. Once it is true, gizmos draw around the position captured then rather than the
    /// current transform.
    /// </summary>
    private bool playing;
    private float distanceToNewSpawnpoint;

    // Network
    public Action<int> OnSpawnObject;
    // int as index, int as object count
    public Action<int, int> OnDespawnObject;

    /// <summary>
    /// Values come back in list order, the same order the indices in the network events use.
    /// </summary>
    public float[] GetDistanceTraveledArray()
    {
        if (currentObjects.Count <= 0) return new float[0];

        float[] array = new float[currentObjects.Count];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = currentObjects[i].DistanceTraveled;
        }
        return array;
    }

    public void SetAllDistanceTraveled(float[] array)
    {
        if (currentObjects.Count <= 0) return;
        // Zeroes progress on inactive objects up to the first active one; its return value is not
        // used here.
        CheckIfObjectsAreActive();

        for (int i = 0; i < currentObjects.Count; i++)
        {
            if (i >= currentObjects.Count || i >= array.Length) break;

            // Only forward corrections of 0.05 or more are applied. Example: a local 0.30 becomes
            // 0.36, but a received 0.33 or 0.20 leaves it unchanged.
            if (array[i] - currentObjects[i].DistanceTraveled >= 0.05)
            {
                currentObjects[i].DistanceTraveled = array[i];
            }
        }
    }

    private void Move()
    {
        for (int i = 0; i < currentObjects.Count; i++)
        {
            currentObjects[i].MoveObject();
            // Clients only move objects. Removal waits for the server's despawn events.
            if (BoltNetwork.IsClient) continue;
            if (currentObjects[i].DistanceTraveled >= 1f)
            {
                // The event carries the index and the count before removal, which
                // RemoveObjectFromEvent checks against its own count.
                OnDespawnObject?.Invoke(i, currentObjects.Count);
                currentObjects[i].SpawnedObject.SetActive(false);
                currentObjects.RemoveAt(i);
            }
            else if (!currentObjects[i].SpawnedObject.activeInHierarchy)
            {
                // Objects that were disabled elsewhere are dropped from the list without being
                // deactivated again.
                OnDespawnObject?.Invoke(i, currentObjects.Count);
                currentObjects.RemoveAt(i);
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (currentObjects.Count > 0) Move();
    }

    private void Start()
    {
        // Cleans the shared set, then works on an instanced copy so each manager has its own pool.
        objectList.Clean();
        objectList = Instantiate(objectList);
        currentObjects = new List<HazardObject>();
        for (int i = 0; i < poolCount; i++)
        {
            GameObject g = Instantiate(objectPrefab, transform.position, transform.rotation, poolParent);
            g.transform.rotation = Quaternion.Euler(0, transform.rotation.y, 0);
            g.SetActive(false);
            objectList.Add(g);
        }

        corners = new Vector3[4];
        SetBoundingCorners();
        originPos = transform.position;

        playing = true;
        lastSpawn = Vector3.zero;

        if (!BoltNetwork.IsRunning)
        {
            StartCoroutine(SpawnHazard());
            return;
        }

        // Copies the seed asset so increments do not change the shared asset. It is then offset by
        // the integer distance from a fixed point, so managers at different positions draw
        // different sequences. Example: a manager at (6,0,12) adds 10.
        seed = Instantiate(seed);
        seed.Variable += (int)(new Vector3(6, 0, 2) - transform.position).magnitude;

        StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        if (BoltNetwork.IsRunning)
        {
            var delay = 0f;
            if (BoltNetwork.IsClient)
            {
                // Half the server ping is taken off the client's two-second wait so it lines up
                // with the server. Mathf.Abs keeps the wait non-negative.
                delay = BoltNetwork.Server.PingNetwork / 2;
            }

            if (BoltNetwork.IsClient)
            {
                yield return new WaitForSeconds(Mathf.Abs(2 - delay));
            }
            else
            {
                yield return new WaitForSeconds(2f);
            }
        }

        if (!BoltNetwork.IsClient)
        {
            StartCoroutine(SpawnHazard());
        }
    }

    private IEnumerator SpawnHazard()
    {
        // Re-seeding before each draw makes every point depend only on the seed value. Every draw,
        // including rejected ones, uses up one seed value.
        UnityEngine.Random.InitState(seed.Variable);
        seed.Variable += 1;
        Vector3 randPos;
        var randX = UnityEngine.Random.Range(-bounds.x, bounds.x);
        var randZ = UnityEngine.Random.Range(-bounds.z, bounds.z);
        randPos = transform.right * randX + transform.forward * randZ + originPos;

        // Redraws until the point is at least spawnSpacing from the last spawn. If the rectangle
        // cannot hold such a point, no draw ever passes.
        while ((lastSpawn - randPos).magnitude < spawnSpacing)
        {
            UnityEngine.Random.InitState(seed.Variable);
            seed.Variable += 1;
            randX = UnityEngine.Random.Range(-bounds.x, bounds.x);
            randZ = UnityEngine.Random.Range(-bounds.z, bounds.z);
            randPos = transform.right * randX + transform.forward * randZ + originPos;
        }
        spawnPoint = randPos;
        lastSpawn = spawnPoint;

        

        GameObject g = objectList.GetAvailable();
        currentObjects.Add(new HazardObject(g));
        currentObjects[currentObjects.Count - 1].DistanceTraveled = 0;
        currentObjects[currentObjects.Count - 1].OriginPosition = spawnPoint;
        // The end point lies distanceToTravel along the manager's forward axis from the spawn
        // point.
        currentObjects[currentObjects.Count - 1].EndPosition = spawnPoint + transform.forward * (float)distanceToTravel;
        g.transform.position = spawnPoint;
        g.transform.rotation = transform.rotation;
        g.SetActive(true);
        // Tells listeners a spawn happened so remote peers can run SpawnObjectFromEvent.
        OnSpawnObject?.Invoke(0);
        yield return new WaitForSeconds((float)spawnInterval);
        // Each pass starts a new coroutine after the interval, so spawning continues until the
        // component's coroutines stop.
        StartCoroutine(SpawnHazard());
    }

    /// <summary>
    /// Repeats SpawnHazard's draw without the event or the timer, so a peer with a matching seed
    /// and last spawn lands on the same point.
    /// </summary>
    public void SpawnObjectFromEvent()
    {
        UnityEngine.Random.InitState(seed.Variable);
        seed.Variable += 1;
        Vector3 randPos;
        var randX = UnityEngine.Random.Range(-bounds.x, bounds.x);
        var randZ = UnityEngine.Random.Range(-bounds.z, bounds.z);
        randPos = transform.right * randX + transform.forward * randZ + originPos;

        while ((lastSpawn - randPos).magnitude < spawnSpacing)
        {
            UnityEngine.Random.InitState(seed.Variable);
            seed.Variable += 1;
            randX = UnityEngine.Random.Range(-bounds.x, bounds.x);
            randZ = UnityEngine.Random.Range(-bounds.z, bounds.z);
            randPos = transform.right * randX + transform.forward * randZ + originPos;
        }
        spawnPoint = randPos;
        lastSpawn = spawnPoint;

        

        GameObject g = objectList.GetAvailable();
        currentObjects.Add(new HazardObject(g));
        currentObjects[currentObjects.Count - 1].DistanceTraveled = 0;
        currentObjects[currentObjects.Count - 1].OriginPosition = spawnPoint;
        currentObjects[currentObjects.Count - 1].EndPosition = spawnPoint + transform.forward * (float)distanceToTravel;
        g.transform.position = spawnPoint;
        g.transform.rotation = transform.rotation;
        g.SetActive(true);
    }

    public void RemoveObjectFromEvent(int index, int count)
    {
        // Applies only when the counts match, so the index refers to the same object on both
        // sides. Otherwise an error is logged when HAZARD logging is active.
        if (count == currentObjects.Count)
        {
            IC_Particle p = currentObjects[index].SpawnedObject.GetComponent<IC_Particle>();
            // Particles are forced before the object is hidden, so the removal stays visible on
            // this peer.
            if (p != null) p.ForceSpawnParticles();
            currentObjects[index].SpawnedObject.SetActive(false);
            currentObjects.RemoveAt(index);
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.HAZARD))
                Debug.LogError("RollingHazardManager: Current object count does not match");
        }
    }

    /// <summary>
    /// Four corners of the rectangle at the current position, ±x along right and ±z along forward.
    /// </summary>
    private void SetBoundingCorners()
    {
        corners[0] = this.transform.right * bounds.x + this.transform.forward * bounds.z + this.transform.position;
        corners[1] = this.transform.right * bounds.x + this.transform.forward * -bounds.z + this.transform.position;
        corners[2] = this.transform.right * -bounds.x + this.transform.forward * bounds.z + this.transform.position;
        corners[3] = this.transform.right * -bounds.x + this.transform.forward * -bounds.z + this.transform.position;
    }

    // Draw the Bounds
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // The red line shows the path every spawned object travels.
        Gizmos.DrawLine(this.transform.position, this.transform.forward * (float)distanceToTravel + this.transform.position);

        Vector3 leftTopWorld;
        Vector3 rightTopWorld;
        Vector3 leftBottomWorld;
        Vector3 rightBottomWorld;

        // While playing, the rectangle stays where Start captured it. In the editor it follows the
        // transform.
        if (playing)
        {
            leftTopWorld = this.transform.right * bounds.x + this.transform.forward * bounds.z + originPos;
            rightTopWorld = this.transform.right * bounds.x + this.transform.forward * -bounds.z + originPos;
            leftBottomWorld = this.transform.right * -bounds.x + this.transform.forward * bounds.z + originPos;
            rightBottomWorld = this.transform.right * -bounds.x + this.transform.forward * -bounds.z + originPos;

            Gizmos.DrawLine(leftTopWorld, rightTopWorld);
            Gizmos.DrawLine(rightTopWorld, rightBottomWorld);
            Gizmos.DrawLine(rightBottomWorld, leftBottomWorld);
            Gizmos.DrawLine(leftBottomWorld, leftTopWorld);
        }
        else
        {
            leftTopWorld = this.transform.right * bounds.x + this.transform.forward * bounds.z + this.transform.position;
            rightTopWorld = this.transform.right * bounds.x + this.transform.forward * -bounds.z + this.transform.position;
            leftBottomWorld = this.transform.right * -bounds.x + this.transform.forward * bounds.z + this.transform.position;
            rightBottomWorld = this.transform.right * -bounds.x + this.transform.forward * -bounds.z + this.transform.position;

            Gizmos.DrawLine(leftTopWorld, rightTopWorld);
            Gizmos.DrawLine(rightTopWorld, rightBottomWorld);
            Gizmos.DrawLine(rightBottomWorld, leftBottomWorld);
            Gizmos.DrawLine(leftBottomWorld, leftTopWorld);
        }
    }

    private bool GetCurrentObject(GameObject go)
    {
        for (int i = 0; i < currentObjects.Count; i++)
        {
            if (currentObjects[i].SpawnedObject == go) return true;
        }
        return false;
    }

    /// <summary>
    /// Walks the list in order, zeroing progress on inactive objects. It stops at the first active
    /// one and returns true, and returns false when the list is empty or nothing is active.
    /// </summary>
    private bool CheckIfObjectsAreActive()
    {
        foreach (HazardObject ho in currentObjects)
        {
            if (ho.SpawnedObject.activeInHierarchy)
            {
                return true;
            }
            else
            {
                ho.DistanceTraveled = 0;
            }
        }
        return false;
    }
}
