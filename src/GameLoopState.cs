/*
 * Round-loop phases; INITIAL_LOADING is declared last, so its value is 5.
 */
using UnityEngine;

public enum GameLoopState {
	WAITING_FOR_PLAYERS,
	COUNTING_DOWN,
	PLAYING,
	ENDING_ROUND,
	LOADING_NEXT,
	INITIAL_LOADING
}
