/// <summary>
/// Three tile categories: ROAD at 0, BUILDING at 1 and NATURE at 2.
/// </summary>
public enum TileCategory {
	ROAD,
	BUILDING,
	NATURE
}
