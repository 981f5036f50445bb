	/*
	 * Shared float asset with a plain get/set property and no change notification.
	 */
	using UnityEngine;

[CreateAssetMenu(fileName = "Float", menuName = "Scriptable Object/Variable/Float", order = 1)]
public class FloatVariable : ScriptableObject
{
	[SerializeField] private float variable;

	public float Variable
	{
		get { return variable; }
		set { variable = value; }
	}
}
