using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Editor panel for power-up type, randomize flag and respawn time.
/// </summary>
public class LevelEditor_PowerupSettings : MonoBehaviour
{
    [SerializeField]
    private Dropdown powerupType;
    private PowerupType type;
    [SerializeField]
    private Toggle randomize;
    [SerializeField]
    private InputField respawnTime;

    /// <summary>
    /// Expects info as [PowerupType, bool, number]; a different order or type throws on the casts.
    /// </summary>
    public void Init(List<object> info)
    {
        type = (PowerupType)info[0];

        // Dropdown option order must match the PowerupType enum values.
        powerupType.value = (int)type;

        randomize.isOn = (bool)info[1];

        respawnTime.text = info[2].ToString();
    }

    public void Save(ref LevelEntity entity)
    {
        type = (PowerupType)powerupType.value;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR))
        {
            Debug.Log("Save settings: ");
            Debug.Log("- " + type);
            Debug.Log("- " + (randomize.isOn.ToString()));
            Debug.Log("- " + (respawnTime.text));
        }
        ObjectInfo objectInfo = new ObjectInfo();
        objectInfo.Position = entity.transform.position;
        objectInfo.Rotation = entity.transform.eulerAngles;
        objectInfo.Scale = entity.transform.localScale;
        // Values are appended in the same order Init reads them.
        objectInfo.fieldValues.Add(type);
        objectInfo.fieldValues.Add(randomize.isOn);
        // Non-integer text throws FormatException.
        objectInfo.fieldValues.Add((System.Convert.ToInt32(respawnTime.text)) );

        entity.Values = objectInfo.fieldValues;
        
        entity.Load(objectInfo, gameObject.name);

    }
}
