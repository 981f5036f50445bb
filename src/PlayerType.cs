/// <summary>
/// Three player kinds: LOCAL at 0, ONLINE at 1 and AI at 2.
/// </summary>
public enum PlayerType
{
	LOCAL,
	ONLINE,
	AI
}
