/*
 * Sets the Steam "steam_display" rich presence token when InitBolt reports a running local server,
 * an online server or a connected client. Every other state leaves the current value as it is.
 */
using UnityEngine;
using Steamworks;

public class Steam_RichPresenceHandler : MonoBehaviour {

	private InitBolt initBoltScript;

	private string strInOnlineGame;
	private string strInLocalGame;

	private void Start() {
		InitBolt.OnInitBoltStateChanged += OnInitBoltStateChanged;
	}


	private void OnInitBoltStateChanged(InitBolt.InitBoltState boltState) {
		switch (boltState) {
			case InitBolt.InitBoltState.OnRunningSinglePlayerServer:
				SteamFriends.SetRichPresence("steam_display", "#Status_InLocalGame");
				break;
			case InitBolt.InitBoltState.OnRunningOnlineServer:
			case InitBolt.InitBoltState.OnClientConnectedAndReady:
				SteamFriends.SetRichPresence("steam_display", "#Status_InOnlineGame");
				break;
		}
	}
}
