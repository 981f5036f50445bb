public class KillStreak {
	public int kills;
	public Players player = Players.NONE;

	public KillStreak(Players player) {
		this.player = player;
	}

	/// <summary>
	/// Returns true if currentKillStreak has reached 3,4,5 or 6 kills in a row
	/// </summary>
	public bool CheckKillStreak(Players shooter, Players target, int weaponID) {

		//set or reset kill streak
		if (target == player || shooter == Players.NONE || weaponID == Hazard.weaponID) {
			// A kill of the tracked player, a kill with no shooter or a hazard kill ends the
			// streak entirely, so the next kill starts from an empty state.
			ResetKillStreak();
		}
		else if (player == Players.NONE) {
			player = shooter;
			kills++;
		}
		else if (player != shooter) {
			kills = 1;
			player = shooter;
		}
		else if (player == shooter) {
			kills++;
		}

		//check if kill streak is reached
		if (kills < 7 && kills > 2) {
			return true;
		}
		else {
			return false;
		}
	}


	/// <summary>
	/// Show current kill streak. Example: 6 kills in a row = tankpocalypse
	/// </summary>
	public AchievementsAndStatsStrings.Achievements GetCurrentKillStreak() {

		// Counts outside 3 to 6 fall back to tanktastic, so call this only after CheckKillStreak
		// returned true.
		AchievementsAndStatsStrings.Achievements currentAchievement = AchievementsAndStatsStrings.Achievements.tanktastic;

		switch (kills) {
			case 3:
				currentAchievement = AchievementsAndStatsStrings.Achievements.tanktastic;
				break;
			case 4:
				currentAchievement = AchievementsAndStatsStrings.Achievements.tankredible;
				break;
			case 5:
				currentAchievement = AchievementsAndStatsStrings.Achievements.tanktastrophy;
				break;
			case 6:
				currentAchievement = AchievementsAndStatsStrings.Achievements.tankpocalypse;
				break;
		}

		return currentAchievement;
	}

	/// <summary>
	/// Sets current kill streak back to 0
	/// </summary>
	public void ResetKillStreak() {
		player = Players.NONE;
		kills = 0;
	}


}
