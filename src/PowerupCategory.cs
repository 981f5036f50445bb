/// <summary>
/// Powerup categories: NORMAL at 0, SPECIAL at 1 and ALL at 2.
/// </summary>
public enum PowerupCategory {
	NORMAL,
	SPECIAL,
	ALL
}
