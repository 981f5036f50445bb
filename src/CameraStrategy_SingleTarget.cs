/*
 * Follows one tank from the shared list with a tilted camera whose distance comes from player zoom
 * input. The component's own transform lerps toward the target, while the child camera sits at an
 * offset derived from tilt and zoom, plus screen shake. Each FixedUpdate reads zoom, takes the
 * first target's position, recomputes the offset, optionally clamps through CameraBounds and then
 * lerps. Enable hooks level loading to reset the position and picks the first tank. Removing a
 * target advances to the next tank, and two debug buttons toggle input locks.
 */
using System;
using UnityEngine;
using Rewired;

public class CameraStrategy_SingleTarget : CameraStrategy
{
    [Header("Camera Settings")]
    [Range(30, 90)]
    public float cameraTiltAngle = 50;

    [SerializeField]
    private float zoom = 50;

    [SerializeField]
    private float zoomSpeed = 10;

    [SerializeField]
    protected bool ignoreBounds = true;

    /// <summary>
    /// Camera local position relative to this rig, rebuilt by CalculateOffset from tilt and zoom.
    /// </summary>
    private Vector3 offset;
    /// <summary>
    /// Keeps its last value when there is no target, so the rig holds still instead of moving.
    /// </summary>
    private Vector3 targetPosition;
    private ScreenShaker screenShaker;

    [Header("Boundries")]
    [SerializeField]
    private CameraBounds cameraBounds;

    private int currentTarget = 0;
    private Player rewiredPlayer;

    /// <summary>
    /// When true, ChangeZoom ignores input; ToggleLockCamera keeps LocalPlayerInput.inputLock set
    /// to its opposite.
    /// </summary>
    private bool lockCameraInput;

    /// <summary>
    /// Created once so that Enable and Disable add and remove the same delegate instance; a fresh
    /// lambda each time would never unsubscribe.
    /// </summary>
    private Action<Theme, String> OnLevelFinishedLoading;

    public override void Initialize(bool enabled, Camera camera, TankPropertiesList tankList)
    {
        base.Initialize(enabled, camera, tankList);

        rewiredPlayer = ReInput.players.GetPlayer(0);

        // Must be fetched before UpdateCamera, which reads the shaker's shake values.
        screenShaker = GetComponent<ScreenShaker>();

        // Runs the full update once so the offset exists before the camera is snapped to it.
        UpdateCamera();

        ForceUpdatePositionAndRotation();

        if(OnLevelFinishedLoading == null)
        {
            OnLevelFinishedLoading = (Theme theme, String level) => { ResetCameraPosition(); };
        }
    }

    public override void Enable()
    {
        base.Enable();

        // Subscribed only while enabled, so a finished level load resets the camera only when this
        // strategy is active.
        LevelManager.OnLevelFinishLoading += OnLevelFinishedLoading;

        // reset true starts at list index 0.
        NextTarget(true);
    }

    public override void Disable()
    {
        base.Disable();

        // Clears any tank input lock set by the debug toggles, so leaving this strategy never
        // leaves player input locked.
        LocalPlayerInput.inputLock = false;

        LevelManager.OnLevelFinishLoading -= OnLevelFinishedLoading;
    }

    public override void Terminate()
    {
        
    }

    public void ResetCameraPosition()
    {
        // Snaps the rig to the origin and the camera to its offset with no lerp; rotational shake
        // is not applied here.
        transform.position = Vector3.zero;
        myCamera.transform.localPosition = offset + screenShaker.FinalPositionalShake;
        myCamera.transform.rotation = Quaternion.Euler(cameraTiltAngle, 0, 0);
    }

    public override void AddTarget(GameObject target)
    {
        // Holds at most one target; further adds are ignored until the list is cleared, so tanks
        // forwarded by the manager never steal focus.
        if (targets.Count == 0)
        {
            base.AddTarget(target);
        }
    }

    public override void RemoveTarget(GameObject target)
    {
        if (this.targets.Contains(target))
        {
            base.RemoveTarget(target);
        }

        // Advances even when the removed tank was not the followed one.
        NextTarget(false);
    }

    public void NextTarget(bool reset)
    {
        // An empty list resets the index, which also avoids an integer modulo by zero.
        if (reset || this.tankList.count <= 0)
        {
            currentTarget = 0;
        }
        else
        {
            // Wraps around: with 3 tanks and index 2, the index becomes 3 % 3 = 0.
            currentTarget = ++currentTarget % this.tankList.count;
        }

        // Clearing first is required because AddTarget accepts a target only when the list is
        // empty.
        ClearTargets();

        if (this.tankList.count > 0)
        {
            AddTarget(this.tankList.Variable[currentTarget].Tank.gameObject);
        }
    }

    private void UpdateCamera()
    {
        ChangeZoom();
        GetTarget();
        CalculateOffset();

        if (!ignoreBounds)
        {
            // The clamp reads offset and zoom, so ChangeZoom and CalculateOffset must run before
            // it.
            targetPosition = cameraBounds.StayWithinBounds(targetPosition, offset, cameraTiltAngle, zoom, myCamera.transform);
        }

        UpdatePositionAndRotation();
    }

    public void ToggleLockCamera()
    {
        lockCameraInput = !lockCameraInput;

        // Zoom reads the tank shoot axes, so when zoom input is live, tank input is locked, and
        // the other way round.
        LocalPlayerInput.inputLock = !lockCameraInput;
    }

    private void ChangeZoom()
    {
        if (lockCameraInput)
        {
            return;
        }

        float zoomOut = this.rewiredPlayer.GetAxis(RewiredInputStrings.tankShootBarrel);
        float zoomIn = this.rewiredPlayer.GetAxis(RewiredInputStrings.tankShootAddon);

        // Example: full zoomOut 1 and zoomIn 0 give 0.5, times zoomSpeed 10 gives +5 per fixed
        // step, kept within 0 to 200.
        float val = (zoomOut - zoomIn) * 0.5f;

        zoom = Mathf.Clamp(zoom + val * zoomSpeed, 0, 200);
    }

    public override void UpdateStrategy()
    {
        if (this.rewiredPlayer.GetButtonDown(RewiredInputStrings.debugActionBottom1))
        {
            ToggleLockCamera();
        }
        else if (this.rewiredPlayer.GetButtonDown(RewiredInputStrings.debugActionBottom2))
        {
            // Flips only the tank input lock and leaves the zoom lock as it is.
            LocalPlayerInput.inputLock = !LocalPlayerInput.inputLock;
        }
    }

    public override void FixedUpdateStrategy()
    {
        UpdateCamera();
    }

    private void GetTarget()
    {
        if (targets.Count == 0)
        {
            return;
        }

        // Only the first target is followed.
        targetPosition = targets[0].transform.position;
    }

    public void ToggleBoundsIgnore(bool value)
    {
        ignoreBounds = value;
    }

    public float Remap(float value, float oldFrom, float oldTo, float newFrom, float newTo)
    {
        // Linear remap; for example, 5 from the range 0 to 10 onto 100 to 200 gives 150.
        return (value - oldFrom) / (oldTo - oldFrom) * (newTo - newFrom) + newFrom;
    }

    private void CalculateOffset()
    {
        // Example: a tilt of 50 gives -40 degrees, so z = sin(-40°)·50 ≈ -32.1 and y =
        // cos(-40°)·50 ≈ 38.3, which puts the camera behind and above at distance zoom; a tilt of
        // 90 puts it straight overhead.
        float radianCameraTiltAngle = cameraTiltAngle - 90;

        float z = Mathf.Sin(radianCameraTiltAngle * Mathf.Deg2Rad) * zoom;
        float y = Mathf.Cos(radianCameraTiltAngle * Mathf.Deg2Rad) * zoom;

        offset = new Vector3(0, y ,z);
    }

    private void UpdatePositionAndRotation()
    {
        // Shake is added after the lerp, so it is not smoothed; the next frame's lerp starts from
        // the shaken position.
        myCamera.transform.localPosition = Vector3.Lerp(myCamera.transform.localPosition, offset, Time.fixedDeltaTime * 10) + screenShaker.FinalPositionalShake;
        myCamera.transform.rotation = Quaternion.Lerp(myCamera.transform.rotation, Quaternion.Euler(cameraTiltAngle, 0, 0), Time.fixedDeltaTime * 10) * screenShaker.FinalRotationShake;
        // moveSpeed comes from the base strategy; unlike the camera lerps above, this uses it
        // instead of the fixed factor 10.
        transform.position = Vector3.Lerp(transform.position, targetPosition, Time.fixedDeltaTime * moveSpeed);
    }

    /// <summary>
    /// Same targets as UpdatePositionAndRotation but with no lerp, for an immediate placement.
    /// </summary>
    private void ForceUpdatePositionAndRotation()
    {
        myCamera.transform.localPosition = offset + screenShaker.FinalPositionalShake;
        myCamera.transform.rotation = Quaternion.Euler(cameraTiltAngle, 0, 0) * screenShaker.FinalRotationShake;
    }

    public void CameraShake(float impact = 1.0f)
    {
        ScreenShaker.AddTrauma(impact);
    }

    public Vector3 GetAverageTarget()
    {
        return targetPosition;
    }
}
