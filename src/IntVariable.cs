/*
 * An asset holding one int; setting Variable stores the value and then calls OnVariableUpdated
 * with it, even when the value is unchanged.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Int", menuName = "Scriptable Object/Variable/Int", order = 1)]
public class IntVariable : ScriptableObject
{
    [SerializeField]
    private int variable;
    public Action<int> OnVariableUpdated = null;

    public int Variable
    {
        get
        {
            return variable;
        }
        set
        {
            variable = value;
            OnVariableUpdated?.Invoke(variable);
        }
    }
}
