/*
 * Four player slots numbered 0 to 3, then NONE at 4.
 */
using UnityEngine;

public enum Players {
	PLAYER1,
	PLAYER2,
	PLAYER3,
	PLAYER4,
	NONE
}
