using UnityEngine;

/// <summary>
/// The ground area a camera may show. The single target camera passes its rig position through
/// StayWithinBounds, so the view stops at the edges of the area.
/// </summary>
public class CameraBounds : MonoBehaviour
{
    /// <summary>
    /// Middle and size of the area on the ground plane, in world space; heights are not used.
    /// </summary>
    [SerializeField]
    private Vector3 center = Vector3.zero;

    [SerializeField]
    private Vector3 size = new Vector3(80, 0, 60);

    /// <summary>
    /// Returns targetPosition moved just far enough that the ground the camera sees stays inside
    /// the bounds. The camera sits offset from the rig, tilted down by cameraTiltAngle and zoom away
    /// from it, looking at the rig. Where the view is larger than the bounds, the rig is held at
    /// their center on that axis.
    /// </summary>
    public Vector3 StayWithinBounds(Vector3 targetPosition, Vector3 offset, float cameraTiltAngle, float zoom, Transform cameraTransform)
    {
        Camera camera = cameraTransform.GetComponent<Camera>();
        float halfFOV = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;

        // Half of what the camera sees around the rig: upright at the rig's distance, then stretched
        // in depth by the tilt.
        float halfHeight = Mathf.Sin(halfFOV) / Mathf.Cos(halfFOV) * zoom;
        float halfDepth = halfHeight / Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad);
        // The camera fills the screen, so its aspect is the screen's.
        float halfWidth = halfHeight * Screen.width / Screen.height;

        targetPosition.x = ClampAxis(targetPosition.x, center.x, size.x * 0.5f - halfWidth);
        targetPosition.z = ClampAxis(targetPosition.z, center.z, size.z * 0.5f - halfDepth);

        return targetPosition;
    }

    private float ClampAxis(float value, float middle, float room)
    {
        if (room <= 0)
        {
            return middle;
        }

        return Mathf.Clamp(value, middle - room, middle + room);
    }
}
