/*
 * Twelve tile types, from SIDEWALK at 0 through EMPTY at 11.
 */
using UnityEngine;

public enum TileType {
	SIDEWALK,
	ROAD_PLAIN,
	ROAD_STRAIGHT,
	ROAD_OUTERCORNER,
	ROAD_INNERCORNER,
	BUILDING_01,
	BUILDING_02,
	BUILDING_03,
	BUILDING_04,
	BUILDING_05,
	BUILDING_06,
	EMPTY
}
