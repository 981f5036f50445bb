/*
 * Loads every ObjectPool asset from a Resources folder and initializes the active ones under this
 * object. This happens either all at once or in a coroutine that waits for each pool to report
 * ready before starting the next. Initialized pools are registered in a static dictionary keyed by
 * display name, which other code reads through GetPool. Their parent transforms go into a static
 * list so ResetPooledObjects can deactivate every pooled child. IsInitialized turns true only
 * after every pool has been handled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPoolManager : Bolt.GlobalEventListener
{
    public List<ObjectPool> objectPools = new List<ObjectPool>();
    private static List<Transform> allPoolParents = new List<Transform>();
    /// <summary>
    /// Static, so it is shared by every manager and readable without an instance.
    /// </summary>
    public static Dictionary<string, ObjectPool> objectPoolDictionary = new Dictionary<string, ObjectPool>();

    public System.Action<ObjectPool> OnInitPool;
    public System.Action<ObjectPool> OnTerminatePool;
    private int objectPoolIndex;
    private bool initialized;
    public bool IsInitialized => initialized;

    public void Initialize(bool instant = false)
    {
        if (!instant)
        {
            StartCoroutine(SequentiallyInitializePools());
        }
        else
        {
            InstantInitialization();
        }
    }

    private void InstantInitialization()
    {
        FindPoolsFromResources();
        foreach (ObjectPool pool in objectPools)
        {
            InitializePool(pool);
        }
        initialized = true;
    }

    void FindPoolsFromResources()
    {
        // Replacing the dictionary drops earlier registrations. allPoolParents is not reset here,
        // and DisableAll skips entries whose transforms have been destroyed.
        objectPoolDictionary = new Dictionary<string, ObjectPool>();
        // AddRange appends, so any pools assigned in the inspector are initialized along with the
        // loaded ones.
        objectPools.AddRange(Resources.LoadAll<ObjectPool>(AssetPathsUtil.objectPools));
    }

    IEnumerator SequentiallyInitializePools()
    {
        FindPoolsFromResources();
        // Waits one frame after loading before the first pool starts.
        yield return null;
        foreach (ObjectPool pool in objectPools)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            {
                Debug.Log("Initializing pool " + pool.name);
            }
            if (InitializePool(pool))
            {
                // Only pools that InitializePool accepted are waited on; inactive pools are passed
                // over at once.
                while (!pool.IsInitialized)
                {
                    yield return null;
                }
            }
        }
        initialized = true;
    }

    private bool InitializePool(ObjectPool pool)
    {
        if (pool.Active)
        {
            StartCoroutine(pool.Initialize(transform));
            var newParent = pool.poolParent;
            OnInitPool?.Invoke(pool);
            allPoolParents.Add(newParent);
            // Dictionary.Add throws ArgumentException if two active pools share a DisplayName.
            objectPoolDictionary.Add(pool.DisplayName, pool);
            return true;
        }
        // Inactive pools are neither started nor registered, so GetPool will not find them.
        return false;
    }

    void Update()
    {
    }

    static void DisableAll()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
        {
            Debug.Log("<color=blue>-> Disable All</color>");
        }
        foreach (var poolParent in allPoolParents)
        {
            if (poolParent == null)
            {
                continue;
            }
            // Iterating a Transform visits direct children only, and each is deactivated.
            foreach (Transform obj in poolParent)
            {
                obj.gameObject.SetActive(false);
            }
        }
    }

    public static void ResetPooledObjects()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
        {
            Debug.Log("<color=blue>Resetting pool</color>");
        }
        DisableAll();
    }

    public static bool GetPool(string key, out ObjectPool pool)
    {
        return objectPoolDictionary.TryGetValue(key, out pool);
    }
}
