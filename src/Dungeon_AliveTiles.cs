/*
 * Turns the floor tiles under this object into projectiles thrown at a nearby target. Start
 * collects the child tiles, and a server prefills a pool of networked flying-tile entities. Once
 * ready, Update looks for a triggerMask collider within range and, if no launch is underway,
 * starts Anticipate for a still-visible tile. Anticipate acts only on the server of a running
 * session: it swaps the floor tile for a pooled flying tile, reports the index through
 * onSpawnTile, lifts it, waits, then launches it. After every tile is used, the component stops
 * checking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Bolt;


public class Dungeon_AliveTiles : Saveable_Entity
{
    #region Fields

    public float range = 10f;
    public float flyupSpeed = 2f;
    public float flytowardsSpeed = 6f;
    public float interval = 2f;
    public float anticipationTime = 3f;
    public LayerMask triggerMask;

    /// <summary>
    /// Holds every active descendant transform except this one, in hierarchy order. Its indices are
    /// what onSpawnTile reports and SpawnTileFromEvent takes.
    /// </summary>
    private List<Transform> tiles = new List<Transform>();
    /// <summary>
    /// True while an Anticipate run is in progress, so only one tile is launched at a time.
    /// </summary>
    private bool active;
    /// <summary>
    /// Latches once all tiles are hidden; after that Update does nothing more.
    /// </summary>
    private bool empty;
    private List<BoltEntity> pool = new List<BoltEntity>();
    /// <summary>
    /// This is the initial pool size; GetAvailable grows the pool beyond it on demand.
    /// </summary>
    private int poolCount = 4;
    public System.Action<int> onSpawnTile;

    // logic
    private bool ready;

    [SerializeField]
    [FMODUnity.EventRefAttribute]
    private string tileRiseSnd;
    [SerializeField]
    [FMODUnity.EventRefAttribute]
    private string tileSpin;
    #endregion


    #region Methods

    private void Start()
    {
        // Get all tiles!
        foreach (Transform child in GetComponentsInChildren<Transform>())
        {
            if(child.transform != this.transform)
                tiles.Add(child.transform);
        }

        // Init pool
        if (BoltNetwork.IsServer)
        {
            InitPool();
        }

        if(BoltNetwork.IsRunning)
        {
            StartCoroutine(Delay());
        }
        else
        {
            ready = true;
        }
    }

    // Create a pool of instant tiles
    private void InitPool()
    {
        for (int i = 0; i < poolCount; i++)
        {
            var instance = BoltNetwork.Instantiate(BoltPrefabs.dungeon_FlyingTiles_Single, transform.position, Quaternion.identity);
            instance.transform.parent = this.transform.parent;

            instance.TakeControl();

            // Inactive entities count as free in GetAvailable.
            instance.gameObject.SetActive(false);
            pool.Add(instance);
        }
    }

    /// <summary>
    /// Returns the first inactive pooled entity, or instantiates, parks and adds a new one, so a
    /// launch never lacks a tile.
    /// </summary>
    private BoltEntity GetAvailable()
    {
        // If there are available tiles, return them!
        for (int i = 0; i < pool.Count; i++)
        {
            if (!pool[i].gameObject.activeInHierarchy)
            {
                return pool[i];
            }
        }

        // Else, create a new one!
        var instance = BoltNetwork.Instantiate(BoltPrefabs.dungeon_FlyingTiles_Single, transform.position, Quaternion.identity);
        instance.transform.parent = this.transform.parent;
        instance.TakeControl();
        instance.gameObject.SetActive(false);
        pool.Add(instance);
        return instance;
    }

    /// <summary>
    /// Clients wait two seconds minus half their ping, the server waits two seconds, and offline
    /// play skips the wait.
    /// </summary>
    private IEnumerator Delay()
    {
        if (BoltNetwork.IsRunning)
        {
            float ping = 0;
            if (BoltNetwork.IsClient)
            {
                ping = BoltNetwork.Server.PingNetwork;
                ping /= 2;
            }
            if (BoltNetwork.IsClient)
                yield return new WaitForSeconds(Mathf.Abs(2f - ping));
            else
                yield return new WaitForSeconds(2f);
        }
        ready = true;
    }

    private void Update()
    {
        if (!ready)
            return;

        if (!empty)
        {
            Collider target = CheckRange();

            if (target != null)
            {
                // Coroutine of anticipation first
                if (!active)
                {
                    // Checked only when a target is found and no launch runs; once this is true,
                    // all further launches stop.
                    if (TilesEmpty())
                    {
                        empty = true;
                        return;
                    }
                    StartCoroutine(Anticipate(GetAvailableTile(), target.transform));
                }
            }
        }
    }

    /// <summary>
    /// Counts hidden tiles and returns true when none is active, which includes an empty tile list.
    /// </summary>
    private bool TilesEmpty()
    {
        // return true if all of them are active
        int emptyCount = 0;
        for(int i = 0; i < tiles.Count; i++)
        {
            if (!tiles[i].gameObject.activeInHierarchy)
            {
                emptyCount ++;
            }
        }

        if (emptyCount >= tiles.Count)
            return true;
        return false;
    }

    /// <summary>
    /// A single active tile is returned directly; otherwise random indices are drawn until an
    /// active one appears. The loop adds the frame's deltaTime per draw up to 10, so at 0.02 s
    /// about 500 draws are allowed, after which the last index is returned as is.
    /// </summary>
    private int GetAvailableTile()
    {
        // Choose tiles in a pattern so that player does not exactly know when it appears
        int tilesActive = 0;

        for (int i = 0; i < tiles.Count; i++)
        {
            if (tiles[i].gameObject.activeInHierarchy)
            {
                tilesActive++;
            }
        }

        if (tilesActive == 1)
        {
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].gameObject.activeInHierarchy)
                {
                    return i;
                }
            }
        }
        float timer = 0f;

        int index = Random.Range(0, tiles.Count);

        // Escape condition
        while (!tiles[index].gameObject.activeInHierarchy)
        {
            if (timer >= 10f)
                break;

            index = Random.Range(0, tiles.Count);

            timer += Time.deltaTime;
        }
        return index;
    }

    private Collider CheckRange()
    {
        // Picks a random collider among those in range, or returns null when none is found.
        Collider[] hits = Physics.OverlapSphere(transform.position, range, triggerMask);

        var index = Random.Range(0, hits.Length);
        if (hits.Length == 0)
            return null;
        return hits[index]; // If all is well then get a random player!
    }

    /// <summary>
    /// Runs only on the server of a running session; elsewhere the coroutine ends without setting
    /// active.
    /// </summary>
    private IEnumerator Anticipate(int index, Transform target)
    {
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            active = true;
            yield return new WaitForSeconds(interval);

            // Move available tile up
            var tile = GetAvailable();
            tile.transform.position = tiles[index].position;
            tile.transform.rotation = tiles[index].rotation;
            tile.gameObject.SetActive(true);

            if (onSpawnTile != null)
                onSpawnTile(index);

            // Disable Tile
            tiles[index].gameObject.SetActive(false);

            // Visual queue for player
            float timer = 0.0f;
            var flyingPos = tile.transform.position;
            // The tile rises 1.5 units at flyupSpeed, arriving after 0.75 s with defaults, and
            // stays up until anticipationTime passes. From trigger to launch takes interval plus
            // twice anticipationTime, which is 8 s with defaults.
            flyingPos.y += 1.5f;
            while (timer < anticipationTime)
            {
                tile.transform.position = Vector3.MoveTowards(tile.transform.position, flyingPos, Time.deltaTime * flyupSpeed);
                timer += Time.deltaTime;
                yield return null;
            }

            // Wait
            timer = 0.0f;
            while (timer < anticipationTime)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            tile.GetComponent<dungeon_SingleAliveTile>().Init(target, flytowardsSpeed);

            active = false;
        }
    }

    /// <summary>
    /// Hides the floor tile at index if it is still shown, without spawning a flying tile.
    /// </summary>
    public void SpawnTileFromEvent(int index)
    {
        // Disable Tile
        if (tiles[index].gameObject.activeInHierarchy)
        {
            tiles[index].gameObject.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// Draws the detection range in the editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(this.transform.position, range);
    }
}
