/*
 * Gathers stat and achievement events from Achievement_Game, Achievement_Tank, Achievement_Weapon
 * and Achievement_InteractableCollider and republishes them through its own static actions, which
 * handlers such as the Steam ones subscribe to. Start loads unlocked states from player prefs and
 * subscribes; OnDestroy saves the states and unsubscribes. Each stat update is first checked
 * against per-achievement thresholds, which may raise a progression notice or an unlock, and is
 * then forwarded. Unlocks are recorded in a static dictionary that every instance shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tanknarok.Achievements;

/// <summary>
/// Main script for Tanknarok achievements,
/// subscribes to various tanknarok game events/actions
/// in order to perform correct stat and achievement operations
/// </summary>
public class Tanknarok_Achievements : MonoBehaviour {

	#region Actions

	/// <summary>
	/// Raised for each stat update from the four sources, after the progression check; Steam_Stats
	/// listens to it.
	/// </summary>
	public static Action<AchievementsAndStatsStrings.Stats, int> OnStatUpdated;
	public static Action<AchievementsAndStatsStrings.Achievements, uint, uint> OnShowAchievementProgression;
	public static Action<AchievementsAndStatsStrings.Achievements> OnUnlockAchievement;

	#endregion Actions

	/// <summary>
	/// Holds entries only for unlocked achievements, whether loaded from prefs or unlocked during
	/// play, so every value is true and a missing key means locked.
	/// </summary>
	protected static Dictionary<AchievementsAndStatsStrings.Achievements, bool> achievementStates = new Dictionary<AchievementsAndStatsStrings.Achievements, bool>();

	protected virtual void Start() {
		GetAchievementStatesFromSave();
		SubscribeToEvents();
	}

	/// <summary>
	/// At destroy, save achievement states
	/// </summary>
	protected virtual void OnDestroy() {
		SaveAchievementStates();
		UnsubscribeFromEvents();
	}
	#region Save/Get Achievement States

	private void GetAchievementStatesFromSave() {
		foreach (AchievementsAndStatsStrings.Achievements achv in System.Enum.GetValues(typeof(AchievementsAndStatsStrings.Achievements))) {
			// Prefs are keyed by the bare enum name, for example "boing", with 1 meaning unlocked.
			// Achievements that are still locked are not added to the dictionary.
			bool unlocked = PlayerPrefsUtils.GetInt(achv.ToString(), 0) == 1;
			if (unlocked) {
				achievementStates[achv] = unlocked;
			}
		}
	}


	private void SaveAchievementStates() {
		// Only keys present in the dictionary are written, so an achievement that was never
		// unlocked keeps whatever pref value it already had.
		foreach (AchievementsAndStatsStrings.Achievements achvKey in achievementStates.Keys) {
			PlayerPrefsUtils.SetInt(achvKey.ToString(), achievementStates[achvKey] ? 1 : 0);
		}
	}

	#endregion Save/Get Achievement States

	#region Subscribe/Unsubscribe

	private void SubscribeToEvents() {

		Achievement_Game.OnStatUpdated += OnStatsUpdated;
		Achievement_Game.OnAchievementUnlocked += UnlockAchievement;

		Achievement_Tank.OnStatUpdated += OnStatsUpdated;

		Achievement_Weapon.OnStatUpdated += OnStatsUpdated;
		Achievement_Weapon.OnAchievementUnlocked += UnlockAchievement;

		Achievement_InteractableCollider.OnStatUpdated += OnStatsUpdated;
		Achievement_InteractableCollider.OnAchievementUnlocked += UnlockAchievement;
	}

	private void UnsubscribeFromEvents() {
		Achievement_Game.OnStatUpdated -= OnStatsUpdated;
		Achievement_Game.OnAchievementUnlocked -= UnlockAchievement;

		Achievement_Tank.OnStatUpdated -= OnStatsUpdated;

		Achievement_Weapon.OnStatUpdated -= OnStatsUpdated;
		Achievement_Weapon.OnAchievementUnlocked -= UnlockAchievement;

		Achievement_InteractableCollider.OnStatUpdated -= OnStatsUpdated;
		Achievement_InteractableCollider.OnAchievementUnlocked -= UnlockAchievement;
	}

	#endregion Subscribe/Unsubscribe

	#region Achievements and Stats


	/// <summary>
	/// The progression check runs first, so any unlock triggered by this value fires before
	/// listeners see the new stat.
	/// </summary>
	private void OnStatsUpdated(AchievementsAndStatsStrings.Stats statType, int statValue) {
		CheckAchievementProgression(statType, statValue);
		OnStatUpdated?.Invoke(statType, statValue);
	}


	private bool AchievementAlreadyUnlocked(AchievementsAndStatsStrings.Achievements achv) {
		string ID = "achv_" + achv.ToString();
		return achievementStates.ContainsKey(achv);
	}

	private void ShowAchievementProgression(AchievementsAndStatsStrings.Achievements achv, uint progress, uint goal) {
		string ID = "achv_" + achv.ToString();
		OnShowAchievementProgression?.Invoke(achv, progress, goal);
	}

	private void UnlockAchievement(AchievementsAndStatsStrings.Achievements achv) {
		string ID = "achv_" + achv.ToString();

		// Unlocking an achievement that is already present still raises OnUnlockAchievement;
		// Steam_Achievements then checks Steam's own state before setting it.
		if (achievementStates.ContainsKey(achv)) {
			achievementStates[achv] = true;
		}
		else {
			achievementStates.Add(achv, true);
		}


		OnUnlockAchievement?.Invoke(achv);

		if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
			Debug.Log("<color=magenta>Unlocked Achievement: </color>" + ID);
		}
	}

	#endregion Achievements and Stats

	/// <summary>
	/// Update progression of an achievement
	/// </summary>
	public void CheckAchievementProgression(AchievementsAndStatsStrings.Stats stat, int statValue) {

		switch (stat) {
			case AchievementsAndStatsStrings.Stats.local_matches_played:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.partyhost, statValue, 50, 100);
				break;
			case AchievementsAndStatsStrings.Stats.bumper_bounces:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.boing, statValue, 250, 500);
				break;
			case AchievementsAndStatsStrings.Stats.coin_urnes_broken:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.coincollector, statValue, 50, 100);
				break;
			case AchievementsAndStatsStrings.Stats.kills:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.tankinator, statValue, 250, 500);
				break;
			case AchievementsAndStatsStrings.Stats.honks:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.dedicatedhonker, statValue, 500, 1000);
				break;
			case AchievementsAndStatsStrings.Stats.kills_krokogator:
				// A middle threshold of 0 means no progression notice is shown, only the unlock at
				// 20.
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.krokogatordundee, statValue, 0, 20);
				break;
			case AchievementsAndStatsStrings.Stats.kills_boomstick:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.thisismyboomstick, statValue, 0, 20);
				break;
			case AchievementsAndStatsStrings.Stats.kills_minigun:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.timetomowthelawn, statValue, 0, 20);
				break;
			case AchievementsAndStatsStrings.Stats.kills_lasergun:
				// One stat feeds two achievements: 20 laser kills unlock the first and 50 unlock
				// the second.
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.notastormtrooper, statValue, 0, 20);
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.definitelynotastormtrooper, statValue, 0, 50);
				break;
			case AchievementsAndStatsStrings.Stats.drones_stunned:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.stopfollowingme, statValue, 50, 100);
				break;
			case AchievementsAndStatsStrings.Stats.online_matches_won:
				CheckStatProgression(AchievementsAndStatsStrings.Achievements.winnerwinnertankdinner, statValue, 0, 10);
				break;
		}
	}


	/// <summary>
	/// Give progression or unlock achievement if goal is reached
	/// </summary>
	private void CheckStatProgression(AchievementsAndStatsStrings.Achievements achv, int currentStat, uint statMed, uint statMax) {

		// The tests use equality, so an achievement fires only on the update that lands exactly on
		// a threshold. For example, bumper_bounces jumping from 499 to 501 passes 500 without
		// unlocking.
		if (currentStat == statMax) {
			UnlockAchievement(achv);
			return;
		}

		// With statMed 250 and statMax 500, a value of 250 shows progress 250 of 500, and any
		// other value below 500 does nothing.
		if (statMed != 0 && currentStat == statMed) {
			ShowAchievementProgression(achv, statMed, statMax);
		}
	}

	private void ResetAchievements() {
		// Zeroes the prefs only for achievements in the dictionary and leaves the dictionary
		// itself untouched.
		foreach (AchievementsAndStatsStrings.Achievements achvKey in achievementStates.Keys) {
			PlayerPrefsUtils.SetInt(achvKey.ToString(), 0);
		}

		if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
			Debug.Log("TANKNAROK_ACHIEVEMENTS |" + "Reset Achievements");
		}
	}

	private const string DEBUG_PREFIX = "TANKNAROK_ACHIEVEMENTS |";

	/// <summary>
	/// Read by Steam_Achievements in its Start to decide whether to clear the Steam achievements.
	/// </summary>
	public static bool resetAchievments = false;

}
