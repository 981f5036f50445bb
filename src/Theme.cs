/*
 * Nine themes; the two lobby entries, MAINLOBBY and WINLOBBY, are 7 and 8.
 */
using UnityEngine;

public enum Theme {
	Natural,	
	Electric,
	Laser,
	Traffic,
	Dungeon,
	Factory,
	Ice,
	MAINLOBBY,
	WINLOBBY
}
