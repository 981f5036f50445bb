using UnityEngine;

/// <summary>
/// Single object reference held in an asset so several objects share it.
/// </summary>
[CreateAssetMenu(fileName = "Gameobject", menuName = "Scriptable Object/Variable/Gameobject", order = 1)]
public class GameObjectVariable : ScriptableObject
{
	[SerializeField] private GameObject variable;

    public GameObject Variable
	{
		get { return variable; }
		set { variable = value; }
	}
}
