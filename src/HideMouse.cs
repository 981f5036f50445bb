/*
 * Keeps a record of the mouse position, taken once when the component wakes.
 */
using UnityEngine;

public class HideMouse : MonoBehaviour
{
    static bool hasBeenCreated = false;

    [SerializeField]
    float visibleTime = 1.5f;

    Vector3 lastMousePos;
    [SerializeField]
    float timer;

    void Awake()
    {
        lastMousePos = Input.mousePosition;
    }
}
