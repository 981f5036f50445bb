/*
 * Mirrors game stat updates into Steam user stats. When Steam is initialized, Start records the
 * app's game ID, registers the received and stored callbacks, requests the current stats and
 * subscribes to Tanknarok_Achievements.OnStatUpdated. Each update sets the stat named after the
 * enum value and then stores it, retrying a failed store every second while Steam stays
 * initialized. If resetStats is set when the stats-received callback arrives, all stats are reset
 * and stored once.
 */
using Steamworks;
using UnityEngine;

public class Steam_Stats : MonoBehaviour {

	private CGameID m_GameID;

	private Callback<UserStatsReceived_t> m_UserStatsReceived;

	private CallResult<UserStatsReceived_t> m_UserStatsReceivedResult;

	private Callback<UserStatsStored_t> m_UserStatsStored;

	private CallResult<UserStatsStored_t> m_UserStatsStoredResult;

	/// <summary>
	/// Checked only when the stats-received callback fires for this game, and cleared after use.
	/// Setting it later has no effect until another such callback arrives.
	/// </summary>
	public bool resetStats = false;

	private const string LOG_PREFIX = "STEAM_STATS |";

	private void Start() {

		if (!SteamManager.Initialized) {
			Destroy(this);
			return;
		}

		m_GameID = new CGameID(SteamUtils.GetAppID());

		m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);

		// This request is what leads to the stats-received callback that handles resetStats.
		if (SteamUserStats.RequestCurrentStats()) {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(LOG_PREFIX + "Requesting current stats from Steam");
			}
		}
		else {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(LOG_PREFIX + "Failed to request current stats");
			}
		}


		Tanknarok_Achievements.OnStatUpdated += OnStatUpdated;
	}

	private void OnDestroy() {
		Tanknarok_Achievements.OnStatUpdated -= OnStatUpdated;
	}

	private void OnUserStatsReceived(UserStatsReceived_t pCallback) {

		// Callbacks whose game ID differs from this app's ID are ignored.
		if ((ulong)m_GameID != pCallback.m_nGameID) {
			return;
		}
		if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
			Debug.Log(LOG_PREFIX + "Received <UserStatsRecieved_t> Callback");
		}


		if (resetStats) {
			ResetSteamStats();
			StoreStats();
			resetStats = false;
		}
	}

	private void OnUserStatsStored(UserStatsStored_t pCallback) {
		if ((ulong)m_GameID != pCallback.m_nGameID) {
			return;
		}

		if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
			Debug.Log(LOG_PREFIX + "Stored stats");
		}
	}

	private void OnStatUpdated(AchievementsAndStatsStrings.Stats statToSet, int statValue) {

		string statType = statToSet.ToString();

		// SetStat only changes the local value; StoreStats is what uploads it.
		if (SteamUserStats.SetStat(statType, statValue)) {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(LOG_PREFIX + "Setting " + statType + " to " + statValue);
			}
			StoreStats();
		}
		else {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(LOG_PREFIX + "Failed to set Steam stat: " + statType);
			}
		}
	}

	public int GetStat(AchievementsAndStatsStrings.Stats statToGet) {

		int statValue = 0;

		// The stat name is the enum value's name. statValue is returned whether or not the read
		// succeeded; only the log shows which case occurred.
		if (SteamUserStats.GetStat(statToGet.ToString(), out statValue)) {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(LOG_PREFIX + "Got stat: " + statToGet.ToString() + " = " + statValue);
			}
		}
		else {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(LOG_PREFIX + "Failed to get stat: " + statToGet.ToString());
			}
		}
		return statValue;
	}

	private void StoreStats() {
		bool success = SteamUserStats.StoreStats();
		if (!success && SteamManager.Initialized) {
			// Retries a second later while Steam stays initialized.
			Invoke(nameof(StoreStats), 1f);
		}
	}

	private void ResetSteamStats() {
		// Passing false resets the stats only and leaves achievements as they are.
		bool successReset = SteamUserStats.ResetAllStats(false);
		if (successReset) {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.Log(LOG_PREFIX + "All stats were reset");
			}
		}
		else {
			if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ACHIEVMENTS_AND_STATS)) {
				Debug.LogError(LOG_PREFIX + "Failed to reset all stats");
			}
		}
	}
}
