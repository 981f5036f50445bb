/*
 * Pools inactive copies of one prefab in the RuntimeSet list, placed under a new parent object.
 * Initialize is a coroutine that empties the list, creates the parent under the given transform,
 * instantiates size copies and subscribes to the BaseShot explode event of each copy that has one;
 * IsInitialized stays false until the loop ends. GetAvailable hands out the first inactive copy
 * and grows the pool by one when none is free. Explosions of pooled shots are re-raised as
 * OnPoolObjectExplode with the pool's display name, and Terminate unsubscribes and destroys the
 * pooled objects.
 */
using System;
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "Pool_newPool", menuName = "Scriptable Object/Special/Object Pool", order = 1)]
public class ObjectPool : RuntimeSet<GameObject>
{
    [SerializeField]
    private string displayName = "PoolName";
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private int size;
    [SerializeField]
    private bool active = true;
    public Action<string, Vector3, Vector3, Players> OnPoolObjectExplode;
    /// <summary>
    /// Set by Initialize; every copy made there is parented under it.
    /// </summary>
    public Transform poolParent;

    [HideInInspector]
    public bool IsInitialized;

    public string DisplayName 
    { 
        get => displayName; 
        set => displayName = value; 
    }

    public GameObject Prefab
    {
        get
        {
            return prefab;
        }
    }

    public ObjectPool(Transform parent, GameObject prefab, int size)
    {
        this.prefab = prefab;
        this.size = size;

        // Initialize is a coroutine: run it to the end so the pool is filled at once.
        IEnumerator filling = Initialize(parent);
        while (filling.MoveNext())
        {
        }
    }

    public ObjectPool(GameObject prefab, int size)
    {
        this.prefab = prefab;
        this.size = size;
    }

    public bool Active
    {
        get
        {
            return active;
        }
    }

    public IEnumerator Initialize(Transform parent)
    {
        IsInitialized = false;
        TanknarokProfiler.BeginSample("ObjectPool.Initialize() - sample");
        // Clean only empties the list; objects made by an earlier run are not destroyed here.
        Clean();
        poolParent = new GameObject().transform;
        poolParent.name = displayName;
        poolParent.transform.position = parent.position;
        poolParent.transform.parent = parent;

        for (int i = 0; i < size; i++)
        {
            GameObject item = GameObject.Instantiate(prefab, poolParent.transform.position, Quaternion.identity, poolParent.transform);
            // Copies start inactive because GetAvailable treats inactive objects as free.
            item.SetActive(false);

            // A copy whose BaseShot lookup ends in a NullReferenceException is still pooled, only
            // without the explode subscription.
            try
            {
                BaseShot shot = item.GetComponent<BaseShot>();
                shot.Initialize();
                shot.OnShotExplode += PoolObjectExploded;
            }
            catch (NullReferenceException)
            {
            }

            list.Add(item);

            // Yields one frame at i = 0, 4, 8 and so on, so a pool of 10 pauses three times while
            // filling.
            if (i%4 == 0)
            {
                yield return null;
            }
        }
        TanknarokProfiler.EndSample();
        IsInitialized = true;
    }

    public void Terminate()
    {
        // Each shot is unsubscribed before its object is destroyed; the entries stay in the list,
        // and GetAvailable skips them once they compare equal to null.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            GameObject shotObj = list[i];

            try
            {
                BaseShot shot = shotObj.GetComponent<BaseShot>();
                shot.OnShotExplode -= PoolObjectExploded;
            }
            catch (NullReferenceException)
            {
            }
            UnityEngine.Object.Destroy(shotObj);
        }
    }

    private void PoolObjectExploded(Vector3 position, Vector3 originPosition, Players owner)
    {
        OnPoolObjectExplode?.Invoke(displayName, position, originPosition, owner);
    }

    /// <summary>
    /// Returns the first live inactive object without activating it, so the caller must activate it
    /// or the next call returns the same one.
    /// </summary>
    public GameObject GetAvailable()
    {
        foreach (GameObject g in list)
        {
            if (g != null)
            {
                if (!g.activeInHierarchy)
                {
                    return g;
                }
            }
        }
        // Growth needs list[0] alive for its parent; the new copy keeps the prefab's own active
        // state, since SetActive is not called here.
        if (list.Count <= 0 || list[0] == null)
        {
            return null;
        }
        else
        {
            GameObject g = GameObject.Instantiate(prefab, list[0].transform.parent);
            ListenToExplosion(g);
            Add(g);
            return g;
        }

    }

    /// <summary>
    /// ID becomes the display name plus the object's 1-based position: the third entry of pool
    /// "Shots" gives "Shots3". When the pool grows after 5 entries, i ends at 5 and is raised to 6,
    /// matching the new copy's place.
    /// </summary>
    public GameObject GetAvailable(ref string ID)
    {
        int i = 0;
        foreach (GameObject g in list)
        {
            i++;
            if (g != null)
            {
                if (!g.activeInHierarchy)
                {
                    ID = displayName + (i).ToString();
                    return g;
                }
            }
        }
        if (list.Count <= 0 || list[0] == null)
        {
            return null;
        }
        else
        {
            // Unlike GetAvailable(), the copy is cloned from list[0] and so carries that object's
            // current state before being reparented.
            GameObject g = GameObject.Instantiate(list[0]);
            g.transform.parent = list[0].transform.parent;
            ListenToExplosion(g);
            Add(g);
            i++;
            ID = displayName + (i).ToString();
            return g;
        }
    }

    /// <summary>
    /// A copy made when the pool grows raises the pool's explode event like the ones made at
    /// start; one without a BaseShot raises none.
    /// </summary>
    private void ListenToExplosion(GameObject item)
    {
        try
        {
            item.GetComponent<BaseShot>().OnShotExplode += PoolObjectExploded;
        }
        catch (NullReferenceException)
        {
        }
    }
}
