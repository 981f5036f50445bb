/*
 * Keeps a pool of hazard objects parented to this transform and switches them on at its position
 * on a timer, with a cap on how many are active at once. Start builds the pool and starts a delay
 * coroutine that sets the active flag, after which Update advances the spawn timer on the server
 * or when no Bolt session runs. Clients instead receive the server's pool state through
 * UpdateSpawnedObjects, which stores per-slot position offsets that UpdateTransforms works off
 * each frame. The Get* methods flatten the pool into arrays in the same slot order that
 * UpdateSpawnedObjects reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class HazardSpawner : Saveable_Entity
{
    /// <summary>
    /// Raised only by the timer-driven Spawn, not by SpawnFromEvent.
    /// </summary>
    public System.Action onSpawn;
    public System.Action onUpdate;

    /// <summary>
    /// Seconds since the last timed spawn, reset to zero whenever it reaches spawnInterval.
    /// </summary>
    float timer;
    /// <summary>
    /// Set by Delay; until then Update returns before doing any work.
    /// </summary>
    bool active;
    [SerializeField]
    GameObject objectToSpawn;

    [HideInInspector]
    public string objectPath = "";

    /// <summary>
    /// Slot order is the index every array method uses; objects are only added, so an index keeps
    /// pointing at the same object.
    /// </summary>
    List<GameObject> objectPool = new List<GameObject>();
    /// <summary>
    /// Client-side pending offset per slot; distanceFromDiff holds how much of that offset is still
    /// left to cover.
    /// </summary>
    Vector3[] positionDifference = new Vector3[0];
    float[] distanceFromDiff = new float[0];

    /// <summary>
    /// Remaining distance above which a client applies the whole offset in one frame instead of
    /// easing.
    /// </summary>
    float teleportThreshold = 2f;
    public int poolCount = 4;
    public float spawnInterval = 6f;
    public int spawnLimit = 20;
    public float startDelay = 0f;
    /// <summary>
    /// Set by each UpdateSpawnedObjects call; mismatches at or below it are neither recorded nor
    /// eased.
    /// </summary>
    float errorMargin;

    public int PoolCount
    {
        get
        {
            // Can exceed poolCount, because GetObjectFromPool adds objects when every slot is
            // busy.
            return objectPool.Count; ;
        }
    }

    public int SpawnedObjectsCount
    {
        get
        {
            return NumberOfSpawnedObjects();
        }
    }

    public override void Init()
    {
        // Loads the prefab that SpawnPool and GetObjectFromPool instantiate.
        objectToSpawn = Resources.Load(objectPath) as GameObject;
    }
    IEnumerator Delay()
    {
        // Under Bolt there is a base wait of 2 seconds before startDelay. A client takes half its
        // server ping off that wait, so a pingDiv of 0.2 gives a wait of |2 - 0.2| = 1.8.
        if (BoltNetwork.IsRunning)
        {
            float pingDiv =0 ;
            if (BoltNetwork.IsClient)
            {
                pingDiv = BoltNetwork.Server.PingNetwork / 2;   
            }


            if (BoltNetwork.IsClient)
            {
                yield return new WaitForSeconds(Mathf.Abs(2 - pingDiv));
            }
            else
            {
                yield return new WaitForSeconds(2);
            }
            
        }
       
        yield return new WaitForSeconds(startDelay);
        active = true;
    }
    void Start()
    {

        // ExecuteInEditMode still calls Start in the editor, so pool building is skipped there.
        if (!Application.isPlaying)
        {
            return;
        }
        SpawnPool();

        StartCoroutine(Delay());

    }

    void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        if (!active)
        {

            return;
        }
        // Runs before the timer check, so client corrections are applied even though clients never
        // advance the timer.
        UpdateTransforms();
        // Only the server or an offline game counts time, so clients get spawns through
        // UpdateSpawnedObjects.
        if (BoltNetwork.IsRunning)
        {
            if (BoltNetwork.IsServer)
            {
                timer += Time.deltaTime;
            }

        }
        else
        {
            timer += Time.deltaTime;

        }

        if (timer >= spawnInterval)
        {
            // Reset rather than reduced, so any time past the interval is dropped and at most one
            // spawn happens per frame.
            timer = 0;

            Spawn();
        }
    }

    void Spawn()
    {
        // The cap counts only active pool objects, so an object that has been switched off frees a
        // place.
        if (NumberOfSpawnedObjects() < spawnLimit)
        {
            onSpawn?.Invoke();
            GameObject g = GetObjectFromPool();
            g.transform.position = transform.position;
            g.SetActive(true);
        }


    }

    /// <summary>
    /// Same placement as Spawn but without raising onSpawn, for spawns triggered from outside.
    /// </summary>
    public void SpawnFromEvent()
    {
        if (NumberOfSpawnedObjects() < spawnLimit)
        {

            GameObject g = GetObjectFromPool();
            g.transform.position = transform.position;
            g.SetActive(true);
        }
    }

    /// <summary>
    /// All arrays are indexed by pool slot and read for every slot. Each Vector2 is taken as x and
    /// z, with y forced to 0.
    /// </summary>
    public void UpdateSpawnedObjects(bool[] boolArray, Vector2[] vector2Array, Vector3[] vector3Array,int count, float errorMargin, float teleportThreshold)
    {
        this.errorMargin = errorMargin;
        this.teleportThreshold = teleportThreshold;



        // Grows only when the pool has outgrown the buffers; the new arrays discard any pending
        // offsets.
        if(positionDifference.Length < objectPool.Count)
        {
            positionDifference = new Vector3[objectPool.Count];
            distanceFromDiff = new float[objectPool.Count];

        }

        for (int i = 0; i < objectPool.Count; i++)
        {


            if (boolArray[i])
            {
                
                if (!objectPool[i].activeInHierarchy)
                {
                    objectPool[i].SetActive(true);
                }
                objectPool[i].transform.eulerAngles = vector3Array[i];
                Vector3 position =  new Vector3(vector2Array[i].x, 0, vector2Array[i].y);
                // Example: local (0,0,0), server (3,0,0), margin 0.5 gives an offset of (3,0,0)
                // and a distance of 3. Below the margin, the earlier pending offset is kept.
                if (Vector3.Distance(objectPool[i].transform.position, position)> errorMargin)
                {
                    positionDifference[i] = position - objectPool[i].transform.position;
                    distanceFromDiff[i] = positionDifference[i].magnitude;

                }

            }
            else

            if (objectPool[i].activeInHierarchy)
            {
                // The slot is inactive on the server but still active here, so the object is ended
                // through its IC components rather than being switched off directly.
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
                    Debug.Log("Calling IC ForceDestroy");

                IC_Destructible destructible = objectPool[i].GetComponent<IC_Destructible>();
                
                IC_Particle particle = objectPool[i].GetComponent<IC_Particle>();
                if (destructible != null)
                {
                    destructible.ForceDestroy();
                }
                if (particle != null)
                {
                    particle.ForceSpawnParticles();
                }
            }
        }

    }

    void UpdateTransforms()
    {
        if (!BoltNetwork.IsRunning)
        {
            return;
        }


        // Only clients correct toward server positions; the server's own objects are left alone.
        if (BoltNetwork.IsClient)
        {
            if (positionDifference.Length == 0)
            {
                return;
            }
            for (int i = 0; i < positionDifference.Length; i++)
            {

                if (distanceFromDiff[i] > teleportThreshold)
                {
                    // Trigger mode and gravity are turned off only around the move and restored in
                    // the same frame.
                    objectPool[i].GetComponent<Collider>().isTrigger = true;
                    objectPool[i].GetComponent<Rigidbody>().useGravity = false;
                    objectPool[i].transform.position += positionDifference[i];
                    distanceFromDiff[i] = 0;
                    objectPool[i].GetComponent<Collider>().isTrigger = false;
                    objectPool[i].GetComponent<Rigidbody>().useGravity = true;

                }
                else
                if (distanceFromDiff[i] > errorMargin)
                {
                    // Moves by offset times deltaTime, covering the offset in about one second.
                    // Example: a distance of 3 with dt 0.02 moves 0.06 and leaves 2.94, and easing
                    // stops once the remainder falls to errorMargin.
                    objectPool[i].GetComponent<Collider>().isTrigger = true;
                    objectPool[i].GetComponent<Rigidbody>().useGravity = false;
                    objectPool[i].transform.position += positionDifference[i] * Time.deltaTime;
                    distanceFromDiff[i] -= (positionDifference[i] * Time.deltaTime).magnitude;
                    objectPool[i].GetComponent<Collider>().isTrigger = false;
                    objectPool[i].GetComponent<Rigidbody>().useGravity = true;

                }
            }


        }
    }


    void SpawnPool()
    {
        for (int i = 0; i < poolCount; i++)
        {
            // Each pooled object starts inactive at the spawner, as a child of it.
            GameObject g = Instantiate(objectToSpawn, transform.position, Quaternion.identity, transform);
            g.SetActive(false);
            objectPool.Add(g);


        }
    }

    /// <summary>
    /// Returns the first inactive slot, or else adds one more object, which also lengthens the
    /// arrays the Get* methods produce.
    /// </summary>
    GameObject GetObjectFromPool()
    {
        for (int i = 0; i < objectPool.Count; i++)
        {
            if (!objectPool[i].activeInHierarchy)
            {


                return objectPool[i];
            }
        }
        GameObject g = Instantiate(objectToSpawn, transform.position, Quaternion.identity, transform);
        g.SetActive(false);
        objectPool.Add(g);
        return g;


    }

    int NumberOfSpawnedObjects()
    {
        int count=0;
        for (int i = objectPool.Count-1; i >= 0; i--)
        {
            if (objectPool[i].activeInHierarchy)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Converts a list of gameobjects into an array of booleans for packaging into an event. TRUE if ACTIVE, FALSE if INACTIVE
    /// </summary>
    public bool[] GetActiveObjects()
    {
        bool[] toReturn = new bool[objectPool.Count];
        for (int i = 0; i < toReturn.Length; i++)
        {
            if (!objectPool[i].activeInHierarchy)
            {

                toReturn[i] = false;
            }
            else
            {
                toReturn[i] = true;
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Converts the positions of the pooled gameobjects into an array of floats for packaging into an event
    /// </summary>
    public float[] GetActiveObjectPositions()
    {
        // Two floats per slot, x then z, including inactive objects; for example, slot 1 at
        // (4,1,7) fills indices 2 and 3 with 4 and 7.
        float[] toReturn = new float[objectPool.Count * 2];
        int index = 0;
        for (int i = 0; i < objectPool.Count; i++)
        {
            Vector3 pos = objectPool[i].transform.position;
            toReturn[index] = pos.x;
            toReturn[++index] = pos.z;
            index++;
        }
        return toReturn;
    }

    public float[] GetActiveObjectRotations()
    {
        // Three Euler angles per slot, so slot i fills indices 3i to 3i+2 in x, y, z order.
        float[] toReturn = new float[objectPool.Count * 3];

        int index = 0;
        for (int i = 0; i < objectPool.Count; i++)
        {


            Vector3 rot = objectPool[i].transform.eulerAngles;
            toReturn[index] = rot.x;
            toReturn[++index] = rot.y;
            toReturn[++index] = rot.z;
            index++;





        }
        return toReturn;
    }

}
