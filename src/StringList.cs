/*
 * An asset holding a list of strings that starts empty; Variable returns the stored list itself
 * and its setter replaces it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "String List", menuName = "Scriptable Object/Collection/String List", order = 1)]
public class StringList : ScriptableObject
{
    [SerializeField]
    private List<string> variable = new List<string>();

    public List<string> Variable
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
