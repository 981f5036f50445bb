/*
 * An asset holding a list of ints; the getter returns the stored list itself, so callers edit it
 * in place.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Int List", menuName = "Scriptable Object/Collection/Int List", order = 1)]
public class IntVariableList : ScriptableObject
{
    [SerializeField]
    private List<int> variable;

    public List<int> Variable
    {
        get
        {
            return variable;
        }
        set
        {
            variable = value;
        }
    }
}
