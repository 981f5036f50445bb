/// <summary>
/// Two input schemes: Controller has value 0 and Keyboard has value 1.
/// </summary>
public enum ControlScheme {
	Controller,
	Keyboard
}
