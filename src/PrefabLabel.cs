/*
 * Shows one placeable prefab's image and cost, and passes that prefab and its editor settings to
 * whoever subscribes to OnObjectSelected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PrefabLabel : MonoBehaviour
{
    [SerializeField] LevelEditorObject levelEditorObject;
    [SerializeField] Image image;
    [SerializeField] Text cost;
    [SerializeField] LayerMask rayMask;

    public System.Action<GameObject, List<HeldObjectSettings>> OnObjectSelected;

    public void Init(LevelEditorObject objIn)
    {
        levelEditorObject = objIn;
        image.sprite = levelEditorObject.Image;
        cost.text = levelEditorObject.Cost.ToString();
    }

    public void SpawnSelectedObject()
    {
        // Init must have run and a handler must be subscribed first, or this call throws.
        OnObjectSelected.Invoke(levelEditorObject.Prefab, levelEditorObject.objectsettings);
    }
}
