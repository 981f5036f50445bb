using UnityEngine;

/// <summary>
/// Default camera: frames every live tank. The rig moves to the middle of the tanks and the camera
/// backs off along its tilt as the tanks spread apart.
/// </summary>
public class CameraStrategy_MultipleTargets : CameraStrategy
{
    [Header("Camera Settings")]
    [Range(30, 90)]
    public float cameraTiltAngle = 50;

    [SerializeField]
    private float minZoom = 40;

    [SerializeField]
    private float maxZoom = 80;

    /// <summary>
    /// Zoom added per unit of distance between the two tanks farthest apart.
    /// </summary>
    [SerializeField]
    private float zoomPerSpread = 0.6f;

    private float zoom;
    private Vector3 offset;
    private Vector3 targetPosition;
    private ScreenShaker screenShaker;

    public override void Initialize(bool enabled, Camera camera, TankPropertiesList tankList)
    {
        base.Initialize(enabled, camera, tankList);

        screenShaker = GetComponent<ScreenShaker>();

        ResetCameraPosition();
    }

    public override void UpdateStrategy()
    {
    }

    public override void FixedUpdateStrategy()
    {
        FrameTargets();

        // Shake is added after the lerp, as in the single target camera, so it is not smoothed.
        myCamera.transform.localPosition = Vector3.Lerp(myCamera.transform.localPosition, offset, Time.fixedDeltaTime * moveSpeed) + screenShaker.FinalPositionalShake;
        myCamera.transform.rotation = Quaternion.Lerp(myCamera.transform.rotation, Quaternion.Euler(cameraTiltAngle, 0, 0), Time.fixedDeltaTime * moveSpeed) * screenShaker.FinalRotationShake;
        transform.position = Vector3.Lerp(transform.position, targetPosition, Time.fixedDeltaTime * moveSpeed);
    }

    public override void AddTarget(GameObject target)
    {
        // The manager adds every tank again when it switches back to this strategy.
        if (!targets.Contains(target))
        {
            base.AddTarget(target);
        }
    }

    public void CameraShake(float impact = 1.0f)
    {
        ScreenShaker.AddTrauma(impact);
    }

    /// <summary>
    /// Snaps the rig and the camera to the current framing without easing.
    /// </summary>
    public void ResetCameraPosition()
    {
        targetPosition = Vector3.zero;
        FrameTargets();

        transform.position = targetPosition;
        myCamera.transform.localPosition = offset;
        myCamera.transform.rotation = Quaternion.Euler(cameraTiltAngle, 0, 0);
    }

    /// <summary>
    /// Sets targetPosition to the middle of the live tanks on the ground plane and the zoom to their
    /// spread. Dead tanks are inactive and left out; with none alive the last framing is kept.
    /// </summary>
    private void FrameTargets()
    {
        int count = 0;
        Vector3 sum = Vector3.zero;
        float spread = 0;
        foreach (GameObject target in targets)
        {
            if (target == null || !target.activeInHierarchy)
            {
                continue;
            }

            Vector3 position = target.transform.position;
            position.y = 0;
            foreach (GameObject other in targets)
            {
                if (other != null && other.activeInHierarchy)
                {
                    Vector3 otherPosition = other.transform.position;
                    otherPosition.y = 0;
                    spread = Mathf.Max(spread, Vector3.Distance(position, otherPosition));
                }
            }
            sum += position;
            count++;
        }

        if (count > 0)
        {
            targetPosition = sum / count;
            zoom = Mathf.Clamp(minZoom + spread * zoomPerSpread, minZoom, maxZoom);
        }
        else if (zoom == 0)
        {
            zoom = minZoom;
        }

        // Same rig offset as the single target camera: zoom is the distance from the rig along the
        // tilt, so the camera looks straight at the rig.
        float angle = (cameraTiltAngle - 90) * Mathf.Deg2Rad;
        offset = new Vector3(0, Mathf.Cos(angle) * zoom, Mathf.Sin(angle) * zoom);
    }
}
