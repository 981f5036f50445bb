/*
 * An editor asset describing one placeable level editor object: the prefab to place, its sprite,
 * its cost and a list of HeldObjectSettings. Prefab, sprite and cost are set in the inspector and
 * read through getter-only properties, while the settings list is also a public field.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Level Editor Object", menuName = "Scriptable Object/Special/Level Editor/Editor Object", order = 1)]
public class LevelEditorObject : ScriptableObject
{
    [SerializeField]
    private GameObject prefab;

    [SerializeField]
    private Sprite image;

    [SerializeField]
    private int cost;

    [SerializeField]
    public List<HeldObjectSettings> objectsettings;

    public GameObject Prefab
    {
        get
        {
            return prefab;
        }
    }

    public Sprite Image
    {
        get
        {
            return image;
        }
    }

    public int Cost
    {
        get
        {
            return cost;
        }
    }
    
    public List<HeldObjectSettings> ObjectSettings
    {
        get 
        {
            return objectsettings;
        }
    }
}
