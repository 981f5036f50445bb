/*
 * Two abstract ScriptableObject bases for collections filled at runtime: RuntimeDictionary keeps a
 * list of values per key, and RuntimeSet keeps one list without duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class RuntimeDictionary<T, A> : ScriptableObject
{
    [SerializeField]
    protected Dictionary<T, List<A>> items = new Dictionary<T, List<A>>();

    public virtual void Add(T key, A value)
    {
        List<A> list;
        // The first value for a key creates that key's list.
        if (!items.ContainsKey(key))
        {
            list = new List<A>();
            list.Add(value);
            items.Add(key, list);
        }
        else
        {
            if (items.TryGetValue(key, out list))
            {
                list.Add(value);
            }
        }
    }

    public virtual void Remove(T key, A value)
    {
        List<A> list;
        if (items.ContainsKey(key))
        {
            if (items.TryGetValue(key, out list))
            {
                // Removes one occurrence; a list left empty stays stored under its key.
                if (list.Contains(value))
                    list.Remove(value);
            }
        }
    }

    public void Clean()
    {
        items.Clear();
    }

    public List<A> GetList(T key)
    {
        List<A> list;
        if (items.TryGetValue(key, out list))
        {
            return list;
        }
        // A missing key gets a new empty list that is not stored, so adding to it leaves the
        // dictionary unchanged.
        return new List<A>();
    }
}

public abstract class RuntimeSet<T> : ScriptableObject
{
    [SerializeField]
    protected List<T> list = new List<T>();

    public virtual void Add(T t)
    {
        // Duplicates are detected with List.Contains, which uses Equals.
        if (!list.Contains(t))
        {
            list.Add(t);
        }
    }

    public virtual void Remove(T t)
    {
        if (list.Contains(t))
        {
            list.Remove(t);
        }
    }

    public void Clean()
    {
        list.Clear();
    }

    public List<T> GetList()
    {
        // Returns the live list, so changes to it change the set.
        return list;
    }
}
