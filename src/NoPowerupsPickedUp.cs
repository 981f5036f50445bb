using System.Collections.Generic;

/// <summary>
/// Static list shared across rounds; Reset must run at round start so earlier pickups do not
/// disqualify a winner.
/// </summary>
public class NoPowerupsPickedUp {

	/// <summary>
	///  refreshes playerList
	/// </summary>
	public static void Reset() {
		playersWithPowerups.Clear();
	}

	/// <summary>
	/// adds a player to noPowerupsPickedUp playerList
	/// </summary>
	public static void AddPlayer(Players pickedUpPowerup) {
		// The guard keeps each player at most once, however many powerups they pick up.
		if (!playersWithPowerups.Contains(pickedUpPowerup)) {
			playersWithPowerups.Add(pickedUpPowerup);
		}
	}

	/// <summary>
	/// Check if player didn't pickup any powerups
	/// </summary>
	/// <returns> false if player did pickup a powerup </returns>
	public static bool CheckPlayerWithoutPowerup(Players winner) {
		if (!playersWithPowerups.Contains(winner)) {
			return true;
		}
		return false;
	}

	private static List<Players> playersWithPowerups = new List<Players>();

}
