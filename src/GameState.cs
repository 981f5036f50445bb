/// <summary>
/// Top-level game states, from LOBBY at 0 to GAMEOVER at 4.
/// </summary>
public enum GameState {
	LOBBY,
	PLAYING,
	LEVELTRANSITION,
	MENU,
	GAMEOVER
}
