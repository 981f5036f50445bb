/*
 * Pools networked controlled-missile shots as Network_NetworkObject entries in the RuntimeSet
 * list. InitServerPool and InitClientPool each empty the list, create a named parent object under
 * the given transform and return it, and spawn size entries, the server with no connection and the
 * client with the given one. Each spawned shot's explode event is re-raised as OnPoolObjectExplode
 * with the display name. GetAvailable returns the first entry whose missile has no owner and
 * spawns one more when none is free.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "Pool_newBoltPool", menuName = "Scriptable Object/Special/Bolt Object Pool", order = 1)]
public class ObjectPoolBolt : RuntimeSet<Network_NetworkObject>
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

    public string DisplayName
    {
        get
        {
            return displayName;
        }
    }

    public GameObject Prefab
    {
        get
        {
            return prefab;
        }
    }

    public bool Active
    {
        get
        {
            return active;
        }
    }

    public Transform InitServerPool(Transform parent)
    {
        Clean();
        GameObject poolParent = new GameObject();
        poolParent.name = displayName;
        poolParent.transform.parent = parent;

        for (int i = 0; i < size; i++)
        {
            Network_NetworkObject item = new Network_NetworkObject();
            // The connection is assigned before Spawn is called; the server pool leaves it null.
            item.connection = null;
            item.Spawn(BoltPrefabs.Shot_ControlledMissile);

            // An entry whose BaseShot lookup throws is still pooled, only without the explode
            // subscription.
            try
            {
                item.networkObject.GetComponent<BaseShot>().OnShotExplode += PoolObjectExploded;
            }
            catch (NullReferenceException)
            {
            }

            list.Add(item);
        }

        return poolParent.transform;
    }

    public Transform InitClientPool(Transform parent, BoltConnection connection)
    {
        Clean();
        GameObject poolParent = new GameObject();
        poolParent.name = displayName;
        poolParent.transform.parent = parent;

        for (int i = 0; i < size; i++)
        {
            Network_NetworkObject item = new Network_NetworkObject();
            // Every client entry shares the one connection passed in.
            item.connection = connection;
            item.Spawn(BoltPrefabs.Shot_ControlledMissile);

            try
            {
                item.networkObject.GetComponent<BaseShot>().OnShotExplode += PoolObjectExploded;
            }
            catch (NullReferenceException)
            {
            }

            list.Add(item);
        }
        return poolParent.transform;
    }

    /// <summary>
    /// Only removes the explode subscriptions; entries stay in the list and nothing is despawned
    /// here.
    /// </summary>
    public void Terminate()
    {
        foreach (Network_NetworkObject shotObj in list)
        {
            try
            {
                shotObj.networkObject.GetComponent<BaseShot>().OnShotExplode -= PoolObjectExploded;
            }
            catch (NullReferenceException)
            {
            }
        }
    }

    private void PoolObjectExploded(Vector3 position, Vector3 originPosition, Players owner)
    {
        OnPoolObjectExplode?.Invoke(displayName, position, originPosition, owner);
    }

    public Network_NetworkObject GetAvailable()
    {
        foreach (Network_NetworkObject g in list)
        {
            if (g.networkObject != null)
            {
                // An entry is free while its missile's Owner is NONE; nothing here claims it, so
                // it stays free until its owner is set elsewhere.
                if (g.networkObject.GetComponent<SC_ControlledMissileBehaviour>().Owner == Players.NONE)
                {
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
            Network_NetworkObject g = new Network_NetworkObject();
            // The new entry copies the first entry's connection, so it belongs to the same network
            // side as the pool.
            g.connection = list[0].connection;
            g.Spawn(BoltPrefabs.Shot_ControlledMissile);
            try
            {
                g.networkObject.GetComponent<BaseShot>().OnShotExplode += PoolObjectExploded;
            }
            catch (NullReferenceException)
            {
            }
            Add(g);
            return g;
        }

    }
}
