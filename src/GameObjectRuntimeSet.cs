/*
 * Pool over a GameObject list in which GetAvailable reuses the first inactive entry or clones
 * list[0] under the same parent and adds the clone.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameObject list", menuName = "Scriptable Object/Collection/GameObject list", order = 1)]
public class GameObjectRuntimeSet : RuntimeSet<GameObject>
{
    public GameObject GetAvailable()
    {
        foreach (GameObject go in list)
        {
            if (go != null && !go.activeInHierarchy)
            {
                return go;
            }
        }

        // list[0] is the clone source, so an empty list or a destroyed first entry gives null.
        if (list.Count == 0 || list[0] == null)
            return null;

        //instantiate new
        var newGo = Instantiate(list[0]);
        newGo.transform.parent = list[0].transform.parent;
        Add(newGo);

        return newGo;
    }
}
