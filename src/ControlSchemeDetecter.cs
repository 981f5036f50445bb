/*
 * Tracks whether player 0's latest input came from a joystick or from keyboard and mouse, and
 * which kind of joystick, in static fields any code can read. Initialize fetches player 0 from
 * Rewired and registers GotInput for button-press and positive-axis events in the Update loop.
 * Each event looks at the controller map of the action's first input source: a joystick map leads
 * to a lookup of its hardware GUID, anything else counts as keyboard and mouse.
 * OnControlSchemeChanged fires only when scheme or controller type differs from the stored values.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ControlSchemeDetecter
{
    private Player rewiredMainPlayer;
    public static ControlScheme currentControlScheme;
    /// <summary>
    /// Starts as CONTROLLER_OTHER, so the first keyboard event already counts as a change and
    /// raises OnControlSchemeChanged.
    /// </summary>
    public static ControllerTypes currentControllerType = ControllerTypes.CONTROLLER_OTHER;
    public static Action<ControlScheme, ControllerTypes> OnControlSchemeChanged;

    /// <summary>
    /// One delegate instance holding GotInput, passed to every registration below.
    /// </summary>
    private System.Action<InputActionEventData> gotInput;

    /// <summary>
    /// Hardware GUIDs from a joystick's controller map, two per listed type; GetControllerType
    /// turns any other GUID into CONTROLLER_OTHER.
    /// </summary>
    static Dictionary<Guid, ControllerTypes> controlTypeIdentificator = new Dictionary<Guid, ControllerTypes>
    {
        { new Guid("19002688-7406-4f4a-8340-8d25335406c8"), ControllerTypes.CONTROLLER_XBOXONE },
        { new Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115"), ControllerTypes.CONTROLLER_XBOXONE },
        { new Guid("71dfe6c8-9e81-428f-a58e-c7e664b7fbed"), ControllerTypes.CONTROLLER_PS4 },
        { new Guid("cd9718bf-a87a-44bc-8716-60a0def28a9f"), ControllerTypes.CONTROLLER_PS4 }
    };

    public void Initialize()
    {
        rewiredMainPlayer = ReInput.players.GetPlayer(0);
        DelegateInputCheck();
    }

    private void DelegateInputCheck()
    {
        gotInput += GotInput;
        rewiredMainPlayer.AddInputEventDelegate(gotInput, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
        rewiredMainPlayer.AddInputEventDelegate(gotInput, UpdateLoopType.Update, InputActionEventType.AxisRawPositive);
        rewiredMainPlayer.AddInputEventDelegate(gotInput, UpdateLoopType.Update, InputActionEventType.AxisRawPositive);
        rewiredMainPlayer.AddInputEventDelegate(gotInput, UpdateLoopType.Update, InputActionEventType.AxisJustPositive);
    }

    void OnDestroy()
    {
        gotInput -= GotInput;
    }

    private void GotInput(InputActionEventData inputData)
    {
        // Only the action's first current input source decides; the string form of its controller
        // map is compared with the joystick map name.
        string activeMap = rewiredMainPlayer.GetCurrentInputSources(inputData.actionName)[0].controllerMap.ToString();
        ControlScheme newControlScheme;
        ControllerTypes newControllerTypes;

        if (activeMap == RewiredInputStrings.joystickMap)
        {
            newControlScheme = ControlScheme.Controller;
            newControllerTypes = GetControllerType(rewiredMainPlayer.GetCurrentInputSources(inputData.actionName)[0].controllerMap.hardwareGuid);
        }
        else
        {
            newControlScheme = ControlScheme.Keyboard;
            newControllerTypes = ControllerTypes.KEYBOARDANDMOUSE;
        }

        // Because the type is compared as well, switching between two joysticks of different types
        // also raises the event.
        if (newControlScheme != currentControlScheme || newControllerTypes != currentControllerType)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            {
                Debug.Log("<color=yellow>ControlSceme was changed to: " + newControlScheme.ToString() + "</color>");
            }
            currentControlScheme = newControlScheme;
            currentControllerType = newControllerTypes;
            OnControlSchemeChanged?.Invoke(currentControlScheme, currentControllerType);
        }
    }

    public static bool IsController
    {
        get { return currentControlScheme == ControlScheme.Controller; }
    }

    public static ControllerTypes GetControllerType(Guid guid)
    {
        ControllerTypes controllerType = ControllerTypes.CONTROLLER_OTHER;
        if (!controlTypeIdentificator.TryGetValue(guid, out controllerType))
        {
            // TryGetValue writes the enum's default value on a miss, so the fallback is set again
            // here.
            controllerType = ControllerTypes.CONTROLLER_OTHER;
        }
        return controllerType;
    }
}
