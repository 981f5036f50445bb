using UnityEngine;

/// <summary>
/// A vehicle; VehicleVariableList keeps a list of them.
/// </summary>
public class Vehicle : MonoBehaviour
{
}
