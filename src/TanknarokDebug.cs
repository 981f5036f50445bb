/*
 * Decides whether log output for a category should be shown, using one static level plus one
 * static on/off flag per category. ALL and NONE override every flag, and only INDIVIDUAL consults
 * the flag for the requested category. Callers check IsLogLevelActive before logging, as the game
 * initializer does for its GAMEMANAGER message.
 */
using UnityEngine;

public class TanknarokDebug : MonoBehaviour
{
	/// <summary>
	/// ALL and NONE are global overrides; INDIVIDUAL is the only level under which the per-category
	/// flags have any effect.
	/// </summary>
	public enum LogLevel
	{
		ALL,
		INDIVIDUAL,
		NONE
	}

	/// <summary>
	/// Each member maps to one flag in the switch below. A category added here without a case falls
	/// through to the default and always logs under INDIVIDUAL.
	/// </summary>
	public enum LogCategory
	{
		ACHIEVMENTS_AND_STATS,
		ANALYTICS,
		AUDIO,
		BOLT,
		COLOR,
		CONNECTIONMANAGER,
		DEBUG_EDITOR_TOOL,
		FILE_READ_WRITE,
		GAMEMANAGER,
		GENERAL,
		HAZARD,
		HOSTMIGRATION,
		INGAMENETWORKMENU,
		INPUT,
		INTERACTABLE_COLLIDER,
		LEVEL_EDITOR,
		LEVEL_LOADING,
		LEVELMANAGER,
		LOCALIZATION,
		MATCHMAKING,
		MESHCOMBINE,
		NETWORK_LEVELMANAGER,
		NETWORK_OTHER,
		NETWORK_STATUS,
		NPC,
		OTHER,
		PLAYER_EXPRESSION,
		POWERUP,
		SCORE,
		SHOT,
		SHOTINFO,
		STATS,
		STEAM,
		TANKS,
		TANKSPAWNER,
		WEAPON
	}

	/// <summary>
	/// Starts at NONE, so with the values shown every category reports inactive, including
	/// matchmaking even though its flag is true.
	/// </summary>
	private static LogLevel logLevel = LogLevel.NONE;

	/// <summary>
	/// These public static toggles are read only under INDIVIDUAL, and they can be flipped at
	/// runtime without any other setup.
	/// </summary>
	public static bool showAchiecementAndStatsLog = false;
	public static bool showAnalyticsLog = false;
	public static bool showAudioLog = false;
	public static bool showBoltLog = false;
	public static bool showColorLog = false;
	public static bool showConnectionManagerLog = false;
	public static bool showDebugToolLog = false;
	public static bool showFileReadWriteLog = false;
	public static bool showGameManagerLog = false;
	public static bool showGeneralLog = false;
	public static bool showHazardLog = false;
	public static bool showHostMigrationLog = false;
	public static bool showIngameNetworkMenuLog = false;
	public static bool showInputLog = false;
	public static bool showInteractableColliderLog = false;
	public static bool showLevelEditorLog = false;
	public static bool showLevelLoadingLog = false;
	public static bool showLevelManagerLog = false;
	public static bool showLocalizationLog = false;
	/// <summary>
	/// The one category enabled by default; it logs under INDIVIDUAL unless it is cleared.
	/// </summary>
	public static bool showMatchmakingLog = true;
	public static bool showMeshcombineLog = false;
	public static bool showNetworkLevelManagerLog = false;
	public static bool showNetworkOtherLog = false;
	public static bool showNetworkStatusLog = false;
	public static bool showNPCLog = false;
	public static bool showOtherLog = false;
	public static bool showPlayerExpressionLog = false;
	public static bool showPowerupLog = false;
	public static bool showScoreLog = false;
	public static bool showShotLog = false;
	public static bool showShotInfoLog = false;
	public static bool showStatsLog = false;
	public static bool showSteamLog = false;
	public static bool showTanksLog = false;
	public static bool showTankSpawnerLog = false;
	public static bool showWeaponLog = false;

	/// <summary>
	/// Example: with logLevel INDIVIDUAL, MATCHMAKING returns true and GAMEMANAGER returns false.
	/// With ALL both return true, and with NONE both return false.
	/// </summary>
	public static bool IsLogLevelActive(LogCategory category)
	{
		if (logLevel == LogLevel.ALL)
			return true;
		if (logLevel == LogLevel.NONE)
			return false;

		// Each case returns its own flag directly. The names differ slightly from the enum, so
		// DEBUG_EDITOR_TOOL reads showDebugToolLog, for example.
		switch (category)
		{
            case LogCategory.ACHIEVMENTS_AND_STATS:
                return showAchiecementAndStatsLog;
            case LogCategory.ANALYTICS:
                return showAnalyticsLog;
            case LogCategory.AUDIO:
                return showAudioLog;
            case LogCategory.BOLT:
                return showBoltLog;
            case LogCategory.COLOR:
                return showColorLog;
            case LogCategory.CONNECTIONMANAGER:
                return showConnectionManagerLog;
            case LogCategory.DEBUG_EDITOR_TOOL:
                return showDebugToolLog;
            case LogCategory.FILE_READ_WRITE:
                return showFileReadWriteLog;
            case LogCategory.GAMEMANAGER:
                return showGameManagerLog;
            case LogCategory.GENERAL:
                return showGeneralLog;
            case LogCategory.HAZARD:
                return showHazardLog;
            case LogCategory.HOSTMIGRATION:
                return showHostMigrationLog;
            case LogCategory.INGAMENETWORKMENU:
                return showIngameNetworkMenuLog;
            case LogCategory.INPUT:
                return showInputLog;
            case LogCategory.INTERACTABLE_COLLIDER:
                return showInteractableColliderLog;
            case LogCategory.LEVEL_EDITOR:
                return showLevelEditorLog;
            case LogCategory.LEVEL_LOADING:
                return showLevelLoadingLog;
            case LogCategory.LEVELMANAGER:
                return showLevelManagerLog;
            case LogCategory.LOCALIZATION:
                return showLocalizationLog;
            case LogCategory.MATCHMAKING:
                return showMatchmakingLog;
            case LogCategory.MESHCOMBINE:
                return showMeshcombineLog;
            case LogCategory.NETWORK_LEVELMANAGER:
                return showNetworkLevelManagerLog;
            case LogCategory.NETWORK_OTHER:
                return showNetworkOtherLog;
            case LogCategory.NETWORK_STATUS:
                return showNetworkStatusLog;
            case LogCategory.NPC:
                return showNPCLog;
            case LogCategory.OTHER:
                return showOtherLog;
            case LogCategory.PLAYER_EXPRESSION:
                return showPlayerExpressionLog;
            case LogCategory.POWERUP:
                return showPowerupLog;
            case LogCategory.SCORE:
                return showScoreLog;
            case LogCategory.SHOT:
                return showShotLog;
            case LogCategory.SHOTINFO:
                return showShotInfoLog;
            case LogCategory.STATS:
                return showStatsLog;
            case LogCategory.STEAM:
                return showSteamLog;
            case LogCategory.TANKS:
                return showTanksLog;
            case LogCategory.TANKSPAWNER:
                return showTankSpawnerLog;
            case LogCategory.WEAPON:
                return showWeaponLog;
            // Reached only by a value outside the named members, such as an integer cast to
            // LogCategory, and such a value is treated as enabled.
            default:
                return true;
		}
	}
}
