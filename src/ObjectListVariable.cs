/*
 * A RuntimeSet of Unity Objects whose Variable property reads or replaces the underlying list,
 * skipping the set's duplicate check.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Object List", menuName = "Scriptable Object/Collection/Object List", order = 1)]
public class ObjectListVariable : RuntimeSet<Object>
{
    public List<Object> Variable
    {
        get
        {
            return list;
        }
        set
        {
            list = value;
        }
    }

}
