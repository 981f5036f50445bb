/*
 * Shares a serialized vehicle list as an asset; Clean empties the list in place, so any holder of
 * the same list sees it empty.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Vehicle List", menuName = "Scriptable Object/Collection/Vehicle List", order = 1)]
public class VehicleVariableList : ScriptableObject
{
    [SerializeField] private List<Vehicle> variable; 
    public List<Vehicle> Variable
    {
        get { return variable; }
        set { variable = value; }
    }
    public void Clean()
    {
        variable.Clear();
    }
}
