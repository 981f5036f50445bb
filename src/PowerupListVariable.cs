/*
 * An asset holding a list of PowerupSpawnerElement entries that starts empty; Variable returns the
 * stored list itself and its setter replaces it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Powerup List", menuName = "Scriptable Object/Collection/Powerup List", order = 1)]
public class PowerupListVariable : ScriptableObject
{
    [SerializeField]
    private List<PowerupSpawnerElement> variable = new List<PowerupSpawnerElement>();

    public List<PowerupSpawnerElement> Variable
    {
        get
        {
            return variable;
        }
        set
        {
            variable = value;
        }
    }
}
