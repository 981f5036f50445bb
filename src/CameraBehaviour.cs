/*
 * Declares a Unity component with no fields, methods or behaviour.
 */
using UnityEngine;
using Rewired;

public class CameraBehaviour : MonoBehaviour
{
}
