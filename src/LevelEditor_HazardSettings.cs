/*
 * Builds and saves the editable numeric settings of a hazard in the level editor. Init clears the
 * rows under settingsParent and creates one input row from intTemplate for each double value,
 * filling in the value. A second pass over the keys then labels the same rows. Save reads every
 * InputField under this object back as doubles and loads them, with the entity's transform, into
 * the entity.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Newtonsoft.Json;

public class LevelEditor_HazardSettings : MonoBehaviour
{
    [SerializeField]
    private Transform settingsParent;

    [Header("Setting Templates")]
    [SerializeField]
    private GameObject intTemplate;
    [SerializeField]
    private GameObject floatTemplate;
    [SerializeField]
    private GameObject boolTemplate;
    [SerializeField]
    private GameObject listTemplate;

    private int numberOfSettings;

    public void Init(Dictionary<string, object> fields)
    {
        // Destroy takes effect at the end of the frame, so childCount stays the same during this
        // loop and every old row is reached.
        for (int i = 0; i < settingsParent.childCount; i++)
        {
            Destroy(settingsParent.GetChild(i).gameObject);
        }

        List<GameObject> objects = new List<GameObject>();

        int index = 0;
        foreach (var field in fields.Values)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR))
                Debug.Log(field.ToString());

            // Only doubles get a row, and index counts the rows.
            if(field is double)
            {
                objects.Add(Instantiate(intTemplate, settingsParent));
                objects[index].GetComponentInChildren<InputField>().text = (field.ToString());
                index++;
            }

            // Counts every field, doubles or not, and keeps adding to the total across Init calls.
            numberOfSettings++;
        }

        index = 0;
        // An unchanged dictionary enumerates Keys in the same order as Values, so the n-th double
        // key labels the n-th row.
        foreach (var name in fields.Keys)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR))
                Debug.Log(name);
            if (!(fields[name] is double))
                continue;

            string[] stringSplit = name.Split(' ');

            // The label is the key's last space-separated word, e.g. "Spike Damage" becomes
            // "Damage".
            objects[index].GetComponentInChildren<Text>().text = stringSplit[stringSplit.Length-1];
            index++;
        }
    }


    /// <summary>
    /// Reused for every Save and handed to the ObjectInfo as the same list instance.
    /// </summary>
    private List<object> values = new List<object>();
    public void Save(ref LevelEntity entity)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR))
            Debug.Log("Save hazard settings");

        InputField[] inputFields = GetComponentsInChildren<InputField>();

        values.Clear();

        foreach (var field in inputFields)
        {
            values.Add(System.Convert.ToDouble(field.text));
        }

        ObjectInfo objectInfo = new ObjectInfo();
        objectInfo.ObjectID = entity.ObjectID;
        objectInfo.Position = entity.transform.position;
        objectInfo.Rotation = entity.transform.eulerAngles;
        objectInfo.Scale = entity.transform.localScale;
        objectInfo.fieldValues = values;

        entity.Load(objectInfo, gameObject.name);

    }
}
