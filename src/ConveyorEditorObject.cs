/*
 * Serializable position and rotation of one conveyor segment, stored by ConveyorManager.
 */
using UnityEngine;

[System.Serializable]
public class ConveyorEditorObject
{
    public Vector3 position;
    public Quaternion rotation;

    public ConveyorEditorObject(Vector3 pos, Quaternion rot)
    {
        this.position = pos;
        this.rotation = rot;
    }
}
