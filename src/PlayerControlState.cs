/*
 * Two player control states: TANK at 0 and NONE at 1.
 */
using UnityEngine;

public enum PlayerControlState {
	TANK,
	NONE
}
