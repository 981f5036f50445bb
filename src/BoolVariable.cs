/*
 * Shared bool asset that calls OnValueChanged with the new value whenever the property is set.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Bool", menuName = "Scriptable Object/Variable/Bool", order = 1)]
public class BoolVariable : ScriptableObject
{
	public Action<bool> OnValueChanged;
	[SerializeField] private bool variable;

    public bool Variable
    {
		get
		{
			return variable;
		}
		set
		{
			variable = value;
			// Fires on every set through the property, even if the value is unchanged.
			OnValueChanged?.Invoke(variable);
		}
	}
}
