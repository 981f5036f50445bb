/*
 * Pool keyed by GameObject in which each key maps to a list of instances. GetAvailable returns an
 * inactive instance or clones one, and returns null for an unknown key.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GameObject Dictionary", menuName = "Scriptable Object/Collection/GameObject Dictionary", order = 1)]
public class GameObjectRuntimeDictionary : RuntimeDictionary<GameObject, GameObject>
{
	/// <summary>
	/// Returns a gameobject based on key.
	/// </summary>
	public GameObject GetAvailable(GameObject key)
	{
		if (items.ContainsKey(key))
		{
			if (items.TryGetValue(key, out var list))
			{
				// The first non-null entry becomes the clone template, and scanning still stops at
				// the first inactive object.
				GameObject template = null;
				foreach (GameObject go in list)
				{
					if (go == null)
					{
						continue;
					}
					if (template == null)
					{
						template = go;
					}
					if (!go.activeInHierarchy)
					{
						return go;
					}
				}
				if (template == null)
				{
					return null;
				}
				//instantiate new
				var newGo = Instantiate(template);
				list.Add(newGo);

				return newGo;
			}
			else
			{
				return null;
			}
		}

		return null;
	}
}
