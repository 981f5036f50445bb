/*
 * Copies a scene object's saveable settings and transform into level data, and writes them back
 * when a level loads. Init reads the public instance fields of the Saveable_Entity on this object
 * or its children into Values, in the order reflection returns them, and Save pairs that list with
 * the transform in an ObjectInfo. Load and LoadWithoutTransform accept data only when its ObjectID
 * matches. InitEntity then sets the fields by the same index order and calls the entity's own
 * Init.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[ExecuteInEditMode]
public class LevelEntity : MonoBehaviour
{
    /// <summary>
    /// Holds one entry per public instance field of the Saveable_Entity, or two arrays for spawn
    /// locations; each Init rebuilds it.
    /// </summary>
    public List<object> Values { get; set; }= new List<object>();
    public int id { get; set; }
    public string ObjectID { get { return objectID; } set { objectID = value; } }
    [SerializeField] string objectID;
    [SerializeField] ObjectType type;
    public ObjectType Type { get { return type; } }
    public List<HeldObjectSettings> LevelEditorSettings { get; set; } = new List<HeldObjectSettings>();
    /// <summary>
    /// Both load methods set this before the ObjectID check.
    /// </summary>
    bool initialized = false;
    public bool Initialized { get { return initialized; } }

    public FieldInfo[] GetFieldInfo()
    {
        FieldInfo[] values = GetComponentInChildren<Saveable_Entity>().GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        // Returns null when the component has no public instance fields.
        if (values.Length != 0)
        {
            return values;
        }
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_LOADING)) Debug.Log("Could not get values");
        return null;
    }

    public virtual void Init()
    {
        // Clearing first keeps a repeated save from appending a second copy of every value.
        if (Values.Count > 0) Values.Clear();

        Saveable_Entity saveableEntity = GetComponent<Saveable_Entity>();
        // A component on this object wins over one found in the children.
        if (saveableEntity == null) saveableEntity = GetComponentInChildren<Saveable_Entity>();

        if (saveableEntity != null)
        {
            // This is an exact type match, so a subclass of SpawnLocations takes the field path
            // below.
            if (saveableEntity.GetType() == typeof(SpawnLocations))
            {
                Vector3[] tankPositions = new Vector3[4];
                Vector3[] tankRotations = new Vector3[4];

                // Needs at least four children; the first four, in order, are the tank spawn
                // points.
                for (int i = 0; i < 4; i++)
                {
                    tankPositions[i] = saveableEntity.transform.GetChild(i).position;
                    tankRotations[i] = saveableEntity.transform.GetChild(i).eulerAngles;
                }

                Values.Add(tankPositions);
                Values.Add(tankRotations);
            }
            else
            {
                // Runs before the fields are read, so whatever it sets is what gets saved.
                saveableEntity.ReadyFields();

                foreach (var val in saveableEntity.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    // A delegate holds other scripts' handlers, no setting: its place is kept empty.
                    Values.Add(typeof(System.Delegate).IsAssignableFrom(val.FieldType) ? null : val.GetValue(saveableEntity));
                }
            }
        }
    }

    public virtual bool Save(int id, ref LevelData data)
    {
        // Refreshes Values just before ObjectInfo.Init takes them.
        Init();

        ObjectInfo info = new ObjectInfo
        {
            ID = id,
            ObjectID = objectID,
            Position = transform.position,
            Rotation = transform.eulerAngles,
            Scale = transform.localScale,
        };
        info.Init(ref data, this);

        return true;
    }

    public virtual bool Load(ObjectInfo info, string objectName)
    {
        initialized = true;
        // On a mismatch the caller gets false and the transform and fields stay untouched.
        if (objectID != info.ObjectID) return false;

        id = info.ID;
        transform.position = info.Position;
        transform.eulerAngles = info.Rotation;
        transform.localScale = info.Scale;

        InitEntity(info);
        return true;
    }
    public virtual bool LoadWithoutTransform(ObjectInfo info, string objectName)
    {
        initialized = true;
        if (objectID != info.ObjectID) return false;

        id = info.ID;
        InitEntity(info);

        return true;
    }
    private void InitEntity(ObjectInfo info)
    {
        Saveable_Entity saveableEntity = GetComponent<Saveable_Entity>();
        if (saveableEntity == null) saveableEntity = GetComponentInChildren<Saveable_Entity>();

        if (saveableEntity != null)
        {
            // Saved value i goes to fields[i], so loading relies on the same field order as
            // saving.
            FieldInfo[] fields = saveableEntity.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            // With more saved values than fields, nothing is set and the entity's Init is not
            // called. With fewer, the trailing fields keep their current values.
            if (info.fieldValues.Count > fields.Length) return;

            for (int i = 0; i < info.fieldValues.Count; ++i)
            {
                // Null entries, such as saved delegate fields, are skipped, so those fields keep
                // their current values.
                if (info.fieldValues[i] != null)
                {
                    // JSON numbers in an object list come back as Int64 or Double and are
                    // converted to the field's type. For example, a saved 2 for a float field
                    // arrives as Int64 2 and is set as 2f, while a Double 1.5 for an int field
                    // becomes 2 through Convert.ToInt32.
                    if (info.fieldValues[i].GetType() == typeof(System.Int64) || info.fieldValues[i].GetType() == typeof(System.Double))
                    {
                        if (fields[i].FieldType == typeof(float))
                        {
                            float val = System.Convert.ToSingle(info.fieldValues[i]);
                            fields[i].SetValue(saveableEntity, val);
                        }
                        else if (fields[i].FieldType == typeof(double))
                        {
                            fields[i].SetValue(saveableEntity, System.Convert.ToDouble(info.fieldValues[i]));
                        }
                        else
                        {
                            int val = System.Convert.ToInt32(info.fieldValues[i]);
                            fields[i].SetValue(saveableEntity, val);
                        }
                    }
                    else if (fields[i].FieldType == typeof(Vector3))
                    {
                        // A Vector3 comes back as a JSON object, so its text is parsed again with
                        // Vector3Converter.
                        Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                        settings.Converters.Add(new Vector3Converter());

                        Vector3 v = (Vector3)Newtonsoft.Json.JsonConvert.DeserializeObject(info.fieldValues[i].ToString(), typeof(Vector3), settings);
                        fields[i].SetValue(saveableEntity, v);
                    }
                    else
                    {
                        // Any other value is set as it is and must already match the field's type.
                        fields[i].SetValue(saveableEntity, info.fieldValues[i]);
                    }
                }
            }
            // Runs only after every field has been set.
            saveableEntity.Init();
        }
    }
}
