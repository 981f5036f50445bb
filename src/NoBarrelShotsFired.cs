using System.Collections.Generic;

/// <summary>
/// State is static and shared by all rounds, so Reset must run at round start or earlier rounds
/// leak in.
/// </summary>
public class NoBarrelShotsFired {

	/// <summary>
	///  refreshes playersShootingWithBarrel
	/// </summary>
	public static void Reset() {
		playersShootingWithBarrel.Clear();
	}

	/// <summary>
	/// adds a player to playersShootingWithBarrel
	/// </summary>
	public static void AddPlayer(Players player) {
		// Duplicates are allowed here; Contains still gives the same answer.
		playersShootingWithBarrel.Add(player);
	}

	/// <summary>
	/// Check if player didn't shoot with a barrel
	/// </summary>
	/// <returns> false if player shot with a barrel </returns>
	public static bool CheckNotShootingWithBarrel(Players winner) {

		if (!playersShootingWithBarrel.Contains(winner)) {
			return true;
		}
		return false;
	}

	private static List<Players> playersShootingWithBarrel = new List<Players>();


}
