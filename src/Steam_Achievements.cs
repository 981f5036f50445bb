/*
 * Forwards the game's achievement events to Steam. Start runs only when the Steam manager is
 * initialized. It then subscribes to the progression and unlock actions of Tanknarok_Achievements
 * and, if that class's static reset flag is set, clears the achievements. OnDestroy removes the
 * subscriptions. Each enum value becomes a Steam ID by prefixing "achv_" to its name. A successful
 * unlock is followed by a store call, which is tried again every second while it fails and Steam
 * stays initialized.
 */
using System;
using UnityEngine;
using Steamworks;

/// <summary>
/// Main script for Steam achievements
/// </summary>
public class Steam_Achievements : MonoBehaviour {
	private const string DEBUG_PREFIX = "STEAM_ACHIEVMENTS | ";

	void Start() {

		// Without Steam the component removes itself before any handler is subscribed, so no Steam
		// call is ever made from it.
		if (!SteamManager.Initialized) {
			Destroy(this);
			return;
		}

		Tanknarok_Achievements.OnShowAchievementProgression += ShowAchievementProgression;
		Tanknarok_Achievements.OnUnlockAchievement += UnlockAchievement;

		if (Tanknarok_Achievements.resetAchievments) {
			ResetAchievements();
		}

	}

	private void OnDestroy() {
		Tanknarok_Achievements.OnShowAchievementProgression -= ShowAchievementProgression;
		Tanknarok_Achievements.OnUnlockAchievement -= UnlockAchievement;
	}

	private bool AchievementAlreadyUnlocked(string ID) {
		bool alreadyUnlocked = false;
		SteamUserStats.GetAchievement(ID, out alreadyUnlocked);
		return alreadyUnlocked;
	}

	private void ShowAchievementProgression(AchievementsAndStatsStrings.Achievements achv, uint progress, uint goal) {

		string ID = "achv_" + achv.ToString();
		SteamUserStats.IndicateAchievementProgress(ID, progress, goal);
	}

	private void UnlockAchievement(AchievementsAndStatsStrings.Achievements achv) {
		string ID = "achv_" + achv.ToString();

		//check if achievement has not been unlocked
		if (!AchievementAlreadyUnlocked(ID)) {
			// SetAchievement only changes the local Steam state; the StoreStats call below is what
			// uploads it.
			bool achvResult = SteamUserStats.SetAchievement(ID);
			if (achvResult) {
				if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
					Debug.Log(DEBUG_PREFIX + "Unlocking achievment: " + ID);
				}
				StoreStats();
			}
			else {
				if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
					Debug.LogError(DEBUG_PREFIX + "Failed to set achievement: " + ID);
				}
			}
		}
		else {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(DEBUG_PREFIX + "Achievement " + ID + " is already unlocked");
			}
		}



	}

	private void StoreStats() {
		bool success = SteamUserStats.StoreStats();
		if (!success && SteamManager.Initialized) {
			// Retries a second later while Steam stays initialized.
			Invoke(nameof(StoreStats), 1f);
		}
	}

	private void ResetAchievements() {

		// Each index from 0 to the number of enum names minus 1 is cast to an enum value. With 5
		// names, for example, this clears the IDs built from values 0 through 4.
		for (int i = 0; i < Enum.GetNames(typeof(AchievementsAndStatsStrings.Achievements)).Length; i++) {
			AchievementsAndStatsStrings.Achievements achv = (AchievementsAndStatsStrings.Achievements)i;
			string ID = "achv_" + achv.ToString();

			bool clearSuccess = SteamUserStats.ClearAchievement(ID);
			if (!clearSuccess) {
				 if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
					 Debug.LogError(DEBUG_PREFIX + "Failed to clear achievement: " + ID);
				 }
			}
		}

	}


}
