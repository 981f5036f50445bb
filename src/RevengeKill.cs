using System.Collections.Generic;

/// <summary>
/// Maps each killed player to whoever killed them last; a later kill of the same target overwrites
/// the earlier killer.
/// </summary>
public class RevengeKill {

	/// <summary>
	/// Should be called at the start of round to clear tankKills
	/// </summary>
	public static void Initialize() {
		tankKills.Clear();
	}

	/// <summary>
	/// Updates tankKills list when a player kills an other player
	/// </summary>
	public static void AddTankKill(Players shooter, Players target) {
		if (tankKills.TryGetValue(target, out Players shoot)) {
			tankKills[target] = shooter;
		}
		else {
			tankKills.Add(target, shooter);
		}
	}

	/// <summary>
	/// Returns true if shooter has been killed by target before
	/// </summary>
	public static bool CheckRevengeKill(Players shooter, Players target) {
		// A self-kill never counts, even if the player's last recorded killer was themselves.
		if (tankKills.TryGetValue(shooter, out Players shoot) && shoot == target && shooter != target) {
			return true;
		}
		return false;
	}

	private static Dictionary<Players, Players> tankKills = new Dictionary<Players, Players>();
}
