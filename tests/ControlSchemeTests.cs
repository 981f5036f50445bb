/*
 * Checks that the control scheme detector, started from keyboard state with a callback that counts
 * changes, switches to the controller scheme and PS4 type when player 0 presses through a joystick
 * map with that hardware GUID, and back to keyboard and mouse on a press with no map.
 */
using System;
using Rewired;
using UnityEngine;
using Xunit;

public class ControlSchemeTests : EngineTest
{
    [Fact]
    public void PadPressSwitchesToItsPadTypeAndAKeyboardPressSwitchesBack()
    {
        // These are static, so the test sets them before Initialize rather than keeping what an
        // earlier test left.
        ControlSchemeDetecter.currentControlScheme = ControlScheme.Keyboard;
        ControlSchemeDetecter.currentControllerType = ControllerTypes.KEYBOARDANDMOUSE;
        int changes = 0;
        ControlSchemeDetecter.OnControlSchemeChanged = (scheme, type) => changes++;
        new ControlSchemeDetecter().Initialize();
        Player player = ReInput.players.GetPlayer(0);

        player.Press("menu_Select", new JoystickMap { hardwareGuid = new Guid("71dfe6c8-9e81-428f-a58e-c7e664b7fbed") });
        EngineLoop.RunFrames(2);
        Assert.Equal(ControlScheme.Controller, ControlSchemeDetecter.currentControlScheme);
        Assert.Equal(ControllerTypes.CONTROLLER_PS4, ControlSchemeDetecter.currentControllerType);

        player.Release("menu_Select");
        player.Press("menu_Back");
        EngineLoop.RunFrame();
        Assert.Equal(ControllerTypes.KEYBOARDANDMOUSE, ControlSchemeDetecter.currentControllerType);
        // One callback per switch: to the pad, then back.
        Assert.Equal(2, changes);
    }
}
