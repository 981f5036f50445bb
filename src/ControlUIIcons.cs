/*
 * Asset holding one icon per input type and choosing among them: keyboard for any scheme other
 * than Controller, and for controllers the PS4 icon for PS4 pads and the Xbox icon for every other
 * type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "controlicons_BehaviourName", menuName = "Scriptable Object/Special/Control/Icon Collection")]
public class ControlUIIcons : ScriptableObject {
    public Sprite keyboard;
    public Sprite xbox;
    public Sprite ps4;

    /// <summary>
    /// Keyboard is used for any scheme other than Controller.
    /// </summary>
    public Sprite GetIcon(ControlScheme controlScheme, ControllerTypes controllerType) {
        if (controlScheme == ControlScheme.Controller) {
            return GetSpesificControllerIcon(controllerType);

        } else return keyboard;
    }

    private Sprite GetSpesificControllerIcon(ControllerTypes controllerType) {
        switch (controllerType) {
            case ControllerTypes.CONTROLLER_XBOXONE:
                return xbox;
            case ControllerTypes.CONTROLLER_PS4:
                return ps4;
            default: // Default to be xbox
                return xbox;
        }
    }
}
