using UnityEngine;

/// <summary>
/// A kill belongs to the same explosion only when its time value equals the stored one exactly.
/// </summary>
public class TwoTanksInOne {

	private static float frame = 0;
	private static int kills = 0;
	private static Players player = Players.NONE;

	/// <summary>
	/// Resets the current check
	/// </summary>
	private static void Reset() {
		// Reset stores Time.time, not the value passed in, so callers must pass Time.time as
		// currentFrame for kills to group.
		frame = Time.time;
		kills = 0;
		player = Players.NONE;
	}

	/// <summary>
	/// Returns true when one explosion kills two or more tanks at the same time
	/// </summary>
	public static bool CheckIfTwoInOne(Players shooter, float currentFrame) {

		//discard previous currentCheck and set a new one if it's a new explosion
		if (frame != currentFrame) {
			Reset();
		}

		//set or increment current check
		if (player == Players.NONE) {
			player = shooter;
			kills++;
		}
		else if (shooter == player) {
			kills++;
		}

		//return true if two or more tanks killed in same explosion
		if (kills >= 2) {
			return true;
		}
		return false;
	}



}
