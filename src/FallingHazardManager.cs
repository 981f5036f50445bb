/*
 * Drops pooled hazard objects at random ground points. Start seeds Unity's global random state,
 * fills a pool of inactive clones, and starts Delay, which sets active once the network wait ends.
 * Update then calls SpawnHazard at spawnsPerSecond, but only on the host or offline, since Bolt
 * clients return early. SpawnHazard picks a point with GetNewSpawnPoint, raises OnSpawnHazard on a
 * networked server, and activates a pooled object there. SpawnHazardFromEvent places a pooled
 * object at a position passed in from outside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FallingHazardManager : Saveable_Entity
{
	[HideInInspector] public string pathToHazard = "";

	[SerializeField] private IntVariable seed;
    [SerializeField] private GameObject hazardToSpawn;

    public float spawnsPerSecond = 1f;

    [SerializeField] private float spawnSpacing = 5f;
    [SerializeField] private float spawnHeight = 50f;
    [SerializeField] private LayermaskVariable layermask;

    private Vector3 spawnPoint = Vector3.zero;
    private Vector3 lastSpawnPoint = Vector3.zero;

    public int poolCount = 6;
    private List<GameObject> pool = new List<GameObject>();

    private float timer;
    private bool active;

    public Action<Vector3> OnSpawnHazard;

	public override void Init()
	{
		// Replaces the serialized prefab. SpawnBombPool clones whatever hazardToSpawn holds when
		// Start runs, so this load only reaches the pool if Init has already run by then.
		hazardToSpawn = Resources.Load(pathToHazard) as GameObject;
	}

    private void SpawnBombPool()
    {
        for (int i = 0; i < poolCount; i++)
        {
            var bomb = Instantiate<GameObject>(hazardToSpawn, transform);
            bomb.SetActive(false);
            pool.Add(bomb);
        }
    }

    /// <summary>
    /// Returns the first inactive pooled object, already activated. When every object is busy, the
    /// pool grows by one clone that comes back still inactive, so callers must SetActive it, as
    /// both spawn methods do.
    /// </summary>
    private GameObject GetAvailableObjectFromPool()
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (!pool[i].activeInHierarchy)
            {
                pool[i].SetActive(true);
                return pool[i];
            }
        }

        var bomb = Instantiate<GameObject>(hazardToSpawn, transform);
        bomb.SetActive(false);
        pool.Add(bomb);
        return bomb;
    }

    private IEnumerator Delay()
    {
        if (BoltNetwork.IsRunning)
        {
            float travelTime = 0;
            // A client subtracts half the server ping from the two-second wait, and Mathf.Abs
            // keeps the wait non-negative if that half exceeds two.
            if (BoltNetwork.IsClient)
                travelTime = BoltNetwork.Server.PingNetwork / 2.0f;

            if (BoltNetwork.IsClient)
                yield return new WaitForSeconds(Mathf.Abs(2.0f - travelTime));
            else
                yield return new WaitForSeconds(2.0f);
        }
        // Offline nothing yields, so active is already true when StartCoroutine returns in Start.
        active = true;
    }
            
    //Init
    void Start()
    {
        UnityEngine.Random.InitState(seed.Variable);
        SpawnBombPool();
        StartCoroutine(Delay());
    }

    //Instantiate
    void Update()
    {
        if (BoltNetwork.IsRunning)
        {
            if (BoltNetwork.IsClient)
                return;
        }
            
        if (!active)
            return;

        timer += Time.deltaTime;
        // Resetting to zero drops any overshoot. With spawnsPerSecond 2 the threshold is 0.5, and
        // because the test is strict, a spawn comes on the first frame the timer passes 0.5.
        if (timer > 1.0f / spawnsPerSecond)
        {
            timer = 0;
            SpawnHazard();
        }
    }

    private void SpawnHazard()
    {
        spawnPoint = GetNewSpawnPoint();

        if (BoltNetwork.IsRunning)
        {
            // Only a running session that is neither client nor single-player raises
            // OnSpawnHazard; the local spawn below happens in every case.
            if (!BoltNetwork.IsClient && !BoltNetwork.IsSinglePlayer)
            {
                OnSpawnHazard?.Invoke(spawnPoint);
            }
        }

        //instantiate new hazard
        GameObject bombs = GetAvailableObjectFromPool();
        bombs.transform.position = spawnPoint;
        bombs.SetActive(true);
    }

    private Vector3 GetNewSpawnPoint()
    {
        // The int overload of Random.Range excludes its maximum, so x is a whole number from -25
        // to 24 and z from -14 to 13.
        float x = UnityEngine.Random.Range(-25, 25);
        float z = UnityEngine.Random.Range(-14, 14);
        Vector3 spawnPoint = new Vector3(x, spawnHeight, z);

        // Redraws until the point lies at least spawnSpacing from the previous one and its ray
        // hits Ground. On the first call the previous point is the origin at y 0, so with
        // spawnHeight 50 the distance is already at least 50.
        while (Vector3.Distance(spawnPoint, lastSpawnPoint) < spawnSpacing ||
            RaycastHitGround(spawnPoint) == false)
        {
            x = UnityEngine.Random.Range(-25, 25);
            z = UnityEngine.Random.Range(-14, 14);
            spawnPoint = new Vector3(x, spawnHeight, z);
        }

        // Scene-view aid: a magenta vertical line from the chosen point down to y -10, shown for
        // one second.
        Debug.DrawLine(spawnPoint, new Vector3(spawnPoint.x, -10, spawnPoint.z), Color.magenta, 1);

        lastSpawnPoint = spawnPoint;
        return spawnPoint;
    }

    public void SpawnHazardFromEvent(Vector3 spawnPos)
    {
        GameObject bombs = GetAvailableObjectFromPool();
        bombs.transform.position = spawnPos;
        bombs.SetActive(true);
    }
    

    private bool RaycastHitGround(Vector3 position)
    {
        Ray ray = new Ray(position, Vector3.down);
        RaycastHit hit;
        // Only the first collider within 100 units counts. A point is rejected if that hit is on
        // any layer other than Ground, or if nothing lies below.
        if (Physics.Raycast(ray, out hit, 100.0f))
        {
            if (hit.collider.gameObject.layer != LayerMask.NameToLayer("Ground"))
            {
                return false;
            }
            return true;
        }

        return false;
    }
}
