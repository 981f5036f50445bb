/*
 * Holds one saved object's ID, ObjectID, transform and field values inside the level data.
 * ObjectDataID keeps a single static counter shared across all instances.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ObjectInfo
{
    public int ID { get; set; }
    public string ObjectID { get; set; }
    public Vector3 Position { get; set; }
    public Vector3 Rotation { get; set; }
    public Vector3 Scale { get; set; }
    public List<object> fieldValues = new List<object>();

    public void Init(ref LevelData data, LevelEntity entity)
    {
        // The info keeps the entity's own list rather than a copy.
        fieldValues = entity.Values;
        data.objectInfo.Add(this);
    }
}

[ExecuteInEditMode]
public class ObjectDataID : MonoBehaviour
{
    public static int objID = 0;
}
