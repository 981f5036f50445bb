/*
 * Shows and saves a powerup spawner's settings in the level editor: a type dropdown, a randomize
 * toggle and a respawn time field. Init fills the toggle and the field from positions 1 and 6 of
 * the given value list. Save writes them back at the same positions in a copy of the entity's
 * Values, then reloads the entity.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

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
    /// Expects info as PowerupSpawn's public fields in order: singlePowerupPath,
    /// setRandomWithinCategory, useTier1-3, startWithRespawning, respawnTime, ...
    /// </summary>
    public void Init(List<object> info)
    {
        // The dropdown shows the type stored by the last Save on this component, not a value from
        // info; before any Save it is the enum's default.
        powerupType.value = (int)type;

        // info[1] must be a boxed bool, or the cast throws.
        randomize.isOn = (bool)info[1];

        respawnTime.text = info[6].ToString();
    }

    public void Save(ref LevelEntity entity)
    {
        // The chosen type is kept on this component and logged, but it is not written into the
        // saved values.
        type = (PowerupType)powerupType.value;
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR))
        {
            Debug.Log("Save settings: ");
            Debug.Log("- " + type);
            Debug.Log("- " + (randomize.isOn.ToString()));
            Debug.Log("- " + (respawnTime.text));
        }
        ObjectInfo objectInfo = new ObjectInfo();
        objectInfo.ObjectID = entity.ObjectID;
        objectInfo.Position = entity.transform.position;
        objectInfo.Rotation = entity.transform.eulerAngles;
        objectInfo.Scale = entity.transform.localScale;
        // The entity's values with the edited ones put where Init reads them.
        objectInfo.fieldValues = new List<object>(entity.Values);
        objectInfo.fieldValues[1] = randomize.isOn;
        // Stored as an int; Convert.ToInt32 throws FormatException on text that is not a whole
        // number, and the list needs at least seven entries.
        objectInfo.fieldValues[6] = (System.Convert.ToInt32(respawnTime.text));

        entity.Values = objectInfo.fieldValues;
        
        entity.Load(objectInfo, gameObject.name);

    }
}
