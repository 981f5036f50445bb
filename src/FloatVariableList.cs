/*
 * Asset holding a serialized list of floats. The property returns the list itself, so callers edit
 * the stored list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Float List", menuName = "Scriptable Object/Collection/Float List", order = 1)]
public class FloatVariableList : ScriptableObject
{
	[SerializeField] private List<float> variable;

	public List<float> Variable
	{
		get { return variable; }
		set { variable = value; }
	}
}
