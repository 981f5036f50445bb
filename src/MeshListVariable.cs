/*
 * An asset holding a list of meshes that starts empty; Variable returns the stored list and its
 * setter replaces it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Mesh List", menuName = "Scriptable Object/Collection/Mesh List", order = 1)]
public class MeshListVariable : ScriptableObject
{
    [SerializeField]
    private List<Mesh> variable = new List<Mesh>();

    public List<Mesh> Variable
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
