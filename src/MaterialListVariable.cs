/*
 * An asset holding a list of materials that starts empty; Variable returns the stored list itself,
 * and its setter replaces it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Material List", menuName = "Scriptable Object/Collection/Material List", order = 1)]
public class MaterialListVariable : ScriptableObject
{
    [SerializeField]
    private List<Material> variable = new List<Material>();

    public List<Material> Variable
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
