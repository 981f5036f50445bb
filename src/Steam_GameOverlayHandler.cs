using Steamworks;
using UnityEngine;

/// <summary>
/// Handles the communtication between Steamworks gameOverlayActivated callback and Tanknaroks overlayWarningHandler
/// </summary>
public class Steam_GameOverlayHandler : MonoBehaviour {

	private Callback<GameOverlayActivated_t> gameOverlayActivated_T;
	private CallResult<GameOverlayActivated_t> gameOverlayActivatedResult;

	void Start() {
		if (SteamManager.Initialized) {
			// The handle must stay in a field for the callback to keep firing; without Steam,
			// nothing is registered.
			gameOverlayActivated_T = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
		}
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
		// The callback comes on opening and on closing; only opening counts.
		if (pCallback.m_bActive != 0) {
			PlatformCallbackHandler.OnSteamOverlayActivated();
		}
	}
}
