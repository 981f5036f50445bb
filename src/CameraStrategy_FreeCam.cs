/*
 * Runs a debug free camera. Each frame it reads Rewired debug buttons that toggle the camera lock
 * and the shared input lock and step a target field of view, and it eases the camera toward that
 * field of view. Each physics step it moves the camera. With no target, stick input turns the
 * camera and moves this pivot transform. With targeting on and a target held, the camera orbits
 * the pivot at an angle and zoom distance while the pivot eases toward the target. Initialize must
 * run first because every input read goes through the player it fetches.
 */
using UnityEngine;
using Rewired;

public class CameraStrategy_FreeCam : CameraStrategy
{
    [SerializeField]
    private float rotationSpeed = 10;
    /// <summary>
    /// Orbit elevation in degrees, converted with Deg2Rad when the targeted camera position is
    /// computed.
    /// </summary>
    private float angleAtCenter = 55;
    /// <summary>
    /// Orbit radius used in targeted mode, kept between 0 and 200 by TranslateWithTarget.
    /// </summary>
    private float zoom = 50;
    private Player rewiredPlayer;

    /// <summary>
    /// Horizontal offset added to the target's ground position; only x and z are ever changed, so y
    /// stays zero.
    /// </summary>
    private Vector3 positionOffset = Vector3.zero;
    private bool lockCamera;
    [SerializeField]
    private float zoomSpeed = 40;

    private float targetFOV;

    private bool targeted;
    private int currentTarget;

    public override void Initialize(bool enabled, Camera camera, TankPropertiesList tankList)
    {
        base.Initialize(enabled, camera, tankList);
        rewiredPlayer = ReInput.players.GetPlayer(0);
    }

    public void ToggleLockCamera()
    {
        lockCamera = !lockCamera;
        // The two locks are kept opposite: locking the camera releases player input, and unlocking
        // it locks player input.
        LocalPlayerInput.inputLock = !lockCamera;
    }

    public override void UpdateStrategy()
    {
        if (rewiredPlayer.GetButtonDown(RewiredInputStrings.debugActionBottom1))
        {
            ToggleLockCamera();
        }
        else if (rewiredPlayer.GetButtonDown(RewiredInputStrings.debugActionBottom2))
        {
            LocalPlayerInput.inputLock = !LocalPlayerInput.inputLock;
        }

        if (rewiredPlayer.GetButtonDown(RewiredInputStrings.debugDPadDown))
        {
            // D-pad down widens the view (zooms out) and up narrows it, in steps of 5 degrees.
            AdjustTargetFOV(5);
        }
        else if (rewiredPlayer.GetButtonDown(RewiredInputStrings.debugDPadUp))
        {
            AdjustTargetFOV(-5);
        }

        UpdateFOV();
    }

    private void UpdateFOV()
    {
        // The lerp factor is deltaTime times 5, so at 60 fps about 8% of the remaining gap closes
        // each frame and the change slows as it nears the target.
        myCamera.fieldOfView = Mathf.Lerp(myCamera.fieldOfView, targetFOV, Time.deltaTime * 5);
    }

    private void AdjustTargetFOV(float amount)
    {
        float test = targetFOV + amount;
        // For example, 58 + 5 = 63 is clamped to 60.
        targetFOV = Mathf.Clamp(test, 15, 60);
    }

    public override void FixedUpdateStrategy()
    {
        MoveCamera();
    }

    public override void Enable()
    {
        lockCamera = false;
        // Restores the base field of view and clears the lock and offset so each activation starts
        // from the same state.
        myCamera.fieldOfView = initialFOV;
        targetFOV = initialFOV;
        positionOffset = Vector3.zero;
        base.Enable();
    }

    public override void Disable()
    {
        myCamera.fieldOfView = initialFOV;
        // Input is released so leaving the free camera never leaves the player locked.
        LocalPlayerInput.inputLock = false;
        base.Disable();
    }

    public void ToggleTargeting (bool value)
    {
        targeted = value;
        if (targeted)
        {
            // Turning targeting on jumps to the first tank in the list; turning it off leaves the
            // current target in place.
            NextTarget(true);
        }
        
    }

    public override void AddTarget (GameObject target)
    {
        // At most one target is held, and only while targeting is on.
        if (targeted && targets.Count == 0)
        {
            base.AddTarget(target);
        }
    }

    public override void RemoveTarget (GameObject target)
    {
        if (targets.Contains(target))
        {
            base.RemoveTarget(target);
        }
        // Advances to the next tank even when the removed object was not tracked.
        NextTarget(false);
    }

    public void NextTarget (bool reset)
    {
        if (reset || tankList.count == 0)
        {
            // An empty list also resets the index, so the modulo below never divides by zero.
            currentTarget = 0;
        }
        else
        {
            // Wraps around the list; with 3 tanks, index 2 advances to 0.
            currentTarget = (currentTarget + 1) % tankList.count;
        }

        ClearTargets();
        if (tankList.count > 0)
        {
            // Goes through the override, so while targeting is off this only clears the targets.
            AddTarget(tankList.Variable[currentTarget].Tank.gameObject);
        }
    }

    private void MoveCamera()
    {
        // Skips moving while the camera object is inactive.
        if (!myCamera.gameObject.activeSelf)
        {
            return;
        }
        if (targeted && targets.Count > 0)
        {
            RotateTargeted();
            TranslateWithTarget();
        }
        else
        {
            Rotate();
            TranslateNoTarget();
        }
    }

    private void Rotate()
    {
        if (lockCamera)
        {
            return;
        }

        //Read player input
        Vector2 aimingAxis = new Vector2(rewiredPlayer.GetAxis(RewiredInputStrings.tankAimHorizontal), rewiredPlayer.GetAxis(RewiredInputStrings.tankAimVertical));

        //Calculate rotation for camera
        Vector3 newRotationEulers = new Vector3(-aimingAxis.y, aimingAxis.x, 0) * rotationSpeed * Time.fixedDeltaTime;

        //Apply accumulation as offset to rotation
        newRotationEulers.x += myCamera.transform.localRotation.eulerAngles.x;
        // Input is added to the current local angles, so rotation builds up over steps; roll is
        // forced to zero.
        newRotationEulers.y += myCamera.transform.localRotation.eulerAngles.y;
        newRotationEulers.z  = 0;

        //Apply the rotation
        myCamera.transform.localRotation = Quaternion.Euler(newRotationEulers);
        // Publishes the pivot's rotation so player input can be read relative to the camera.
        LocalPlayerInput.inputRotationAddon = transform.rotation;
    }

    private void RotateTargeted()
    {
        if (lockCamera)
        {
            return;
        }

        //Read player input
        Vector2 aimingAxis = new Vector2(rewiredPlayer.GetAxis(RewiredInputStrings.tankAimHorizontal), rewiredPlayer.GetAxis(RewiredInputStrings.tankAimVertical));
        Vector2 movingAxis = new Vector2(rewiredPlayer.GetAxis(RewiredInputStrings.tankMoveHorizontal), rewiredPlayer.GetAxis(RewiredInputStrings.tankMoveVertical));

        //Calculate rotation for camera on its axis and on the parent
        Vector3 aimingRotation = new Vector3(aimingAxis.x, -aimingAxis.y, 0) * rotationSpeed * Time.fixedDeltaTime;
        Vector3 movingRotation = movingAxis * rotationSpeed * Time.fixedDeltaTime;

        //Apply accumulation as offset to rotation
        angleAtCenter -= aimingRotation.y;

        //Calculate new position
        float y = Mathf.Sin(angleAtCenter * Mathf.Deg2Rad) * zoom;
        float z = Mathf.Cos(angleAtCenter * Mathf.Deg2Rad) * zoom;

        //Apply the accumulated rotation to our position
        myCamera.transform.localPosition = new Vector3(0, y, -z);

        //Look at target
        Vector3 lookRotation = Quaternion.LookRotation(transform.position - myCamera.transform.position).eulerAngles;
        // Only pitch is kept from the look direction; yaw comes from rotating the pivot below.
        lookRotation = new Vector3(lookRotation.x, 0, 0);

        //Apply the rotation
        myCamera.transform.localRotation = Quaternion.Euler(lookRotation);

        //Apply the accumulated rotation to our pivot transform
        transform.Rotate(0, aimingRotation.x, 0);
        LocalPlayerInput.inputRotationAddon = transform.rotation;
    }

    private void TranslateNoTarget()
    {
        if (lockCamera)
        {
            return;
        }
        //Read player input
        Vector2 movementAxis = new Vector2(rewiredPlayer.GetAxis(RewiredInputStrings.tankMoveHorizontal), rewiredPlayer.GetAxis(RewiredInputStrings.tankMoveVertical));
        float fireShootBarrel = rewiredPlayer.GetAxis(RewiredInputStrings.tankShootBarrel);
        float fireShootAddon = rewiredPlayer.GetAxis(RewiredInputStrings.tankShootAddon);
        // Barrel minus addon, halved, gives vertical movement; full barrel alone moves up at half
        // speed.
        float movementHeight = (fireShootBarrel - fireShootAddon) * 0.5f;

        //Calculate direction target should be moved in
        Vector3 movementVector = new Vector3(movementAxis.x, movementHeight, movementAxis.y) * moveSpeed * Time.fixedDeltaTime;
        // Rotating by the pivot makes movement relative to the way the camera faces.
        movementVector = transform.rotation * movementVector;

        //Apply direction
        transform.localPosition += movementVector;
    }

    private void TranslateWithTarget ()
    {
        if (!lockCamera)
        {
            Vector2 movementAxis = new Vector2(rewiredPlayer.GetAxis(RewiredInputStrings.tankMoveHorizontal), rewiredPlayer.GetAxis(RewiredInputStrings.tankMoveVertical));
            float fireShootBarrel = rewiredPlayer.GetAxis(RewiredInputStrings.tankShootBarrel);
            float fireShootAddon = rewiredPlayer.GetAxis(RewiredInputStrings.tankShootAddon);
            float movementHeight = (fireShootBarrel - fireShootAddon) * 0.5f;

            Vector3 movementVector = new Vector3(movementAxis.x, movementHeight, movementAxis.y) * zoomSpeed * Time.fixedDeltaTime;
            // The vertical input axis changes orbit distance here instead of height.
            zoom = Mathf.Clamp(zoom + movementVector.y, 0, 200);
            
            positionOffset.x += movementVector.x;
            positionOffset.z += movementVector.z;
        }


        Vector3 newPos = targets[0].transform.position;
        // The target is flattened to ground level so the pivot ignores its height.
        newPos.y = 0;
        // Easing toward the target runs even while the camera is locked.
        transform.position = Vector3.Lerp(transform.position, newPos + positionOffset, moveSpeed * Time.fixedDeltaTime);
    }
}
