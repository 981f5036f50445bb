/// <summary>
/// Keyboard-and-mouse input at 0, then three controller kinds at 1 to 3.
/// </summary>
public enum ControllerTypes
{
    KEYBOARDANDMOUSE,
    CONTROLLER_XBOXONE,
    CONTROLLER_PS4,
    CONTROLLER_OTHER
}
