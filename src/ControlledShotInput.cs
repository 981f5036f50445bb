using Rewired;

using UnityEngine;

// UTILITY SCRIPT
public class ControlledShotInput : MonoBehaviour {
    /// <summary>
    /// Shared by every instance and filled by GlobalInit, which fetches it again once the old
    /// camera has been destroyed.
    /// </summary>
    private static Camera mainCamera;
    private Player rewiredPlayer;
    private ControlScheme controlScheme = ControlScheme.Keyboard;
    private System.Action<InputActionEventData> gotInput;
    private static LayerMask mouseColliderMask;

    private static bool globallyInitialized = false;
    private void GlobalInit() {
        if (mainCamera == null)
            mainCamera = Camera.main;
        if (globallyInitialized)
            return;

        mainCamera = Camera.main;
        mouseColliderMask = new LayerMask();
        // Bit mask with only the mouse collision layer set, so the aim ray hits nothing else.
        mouseColliderMask = 1 << TagsAndLayersUtil.mouseCollisionLayer;
        globallyInitialized = true;
    }

    private bool playerControlled = false;
    public bool IsPlayerControlled => playerControlled;

    public static System.Action<Players, ControllableShot> OnAIGainedControl,
        OnAILostControl;

    //set rewired player and sub to their input
    public void Activate(Player rewiredPlayer, ControllableShot controllableShot) {
        // Must run before anything reads mainCamera or the mask; later calls only refresh a destroyed camera.
        GlobalInit();
        this.rewiredPlayer = rewiredPlayer;
        //if these is no rewired player, the AI is controlling this UGV
        if (rewiredPlayer == null) {
            // A null player means AI steering, so listeners are told and no Rewired delegate is
            // added.
            OnAIGainedControl?.Invoke(controllableShot.Owner, controllableShot);
            playerControlled = false;
            return;
        }
        // The delegate field is kept so Deactivate removes exactly the same delegate it added.
        gotInput += CheckControllerScheme;
        //subscribe to Rewired input
        rewiredPlayer.AddInputEventDelegate(gotInput, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive);
        playerControlled = true;
    }

    //unsubscribe from Rewired
    public void Deactivate(ControllableShot controllableShot) {
        if (rewiredPlayer != null) {
            rewiredPlayer.RemoveInputEventDelegate(gotInput, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive);
            gotInput -= CheckControllerScheme;
        }
        else {
            // Only the AI path fires the lost-control event, matching the gained event in
            // Activate.
            OnAILostControl?.Invoke(controllableShot.Owner, controllableShot);
        }
        rewiredPlayer = null;
    }

    //checks if controller or keyboard was last used, and sets control scheme.
    private void CheckControllerScheme(InputActionEventData inputData) {
        // Assumes the action has at least one current input source; index 0 is the most recent
        // device.
        if (Controller(rewiredPlayer.GetCurrentInputSources(inputData.actionName)[0].controllerMap.ToString())) {
            controlScheme = ControlScheme.Controller;
        }
        else {
            controlScheme = ControlScheme.Keyboard;
        }
    }

    // checks if input is from controller
    public bool Controller(string input) {
        return input == RewiredInputStrings.joystickMap;
    }

    // check for input using both mouse and joystick
    public Vector3 GetInputDirection() {
        if (controlScheme == ControlScheme.Controller) {
            return new Vector3(rewiredPlayer.GetAxis(RewiredInputStrings.tankAimHorizontal),
                0, rewiredPlayer.GetAxis(RewiredInputStrings.tankAimVertical));
        }
        else if (controlScheme == ControlScheme.Keyboard) {
            // Mouse aim casts onto the mouse collision layer up to 10000 units and flattens the
            // result to the XZ plane.
            if (Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 10000f, mouseColliderMask)) {
                Vector3 moveDir = hit.point - transform.position;
                return new Vector3(moveDir.x, 0, moveDir.z);
            }
        }
        // Returned when no scheme matches or the mouse ray misses, so callers get no direction.
        return Vector3.zero;
    }
}
