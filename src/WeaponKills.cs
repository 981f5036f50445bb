/// <summary>
/// Maps a weapon ID to the kill stat to update. IDs 10, 24, 25 and 27 each pick their own weapon
/// stat, while 26 and every other ID fall back to the general kills stat.
/// </summary>
public class WeaponKills {

	/// <summary>
	/// Give an enum stat based on the weaponID
	/// </summary>
	public static AchievementsAndStatsStrings.Stats GetWeaponToUpdate(int weaponID) {

		AchievementsAndStatsStrings.Stats currentStat = AchievementsAndStatsStrings.Stats.kills;

		switch (weaponID) {
			case 10:
				currentStat = AchievementsAndStatsStrings.Stats.kills_lasergun;
				break;
			case 24:
				currentStat = AchievementsAndStatsStrings.Stats.kills_krokogator;
				break;
			case 25:
				currentStat = AchievementsAndStatsStrings.Stats.kills_minigun;
				break;
			case 26:
				break;
			case 27:
				currentStat = AchievementsAndStatsStrings.Stats.kills_boomstick;
				break;
		}

		return currentStat;
	}
}
