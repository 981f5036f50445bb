/*
 * Lets Steam friends join a running match through rich presence. Start needs both Steam and an
 * InitBolt component in the scene; it then listens for InitBolt state changes and for Steam's
 * join-request callback. When the game becomes an online server or a connected client, the
 * "connect" key is set; starting a single-player server clears it. A friend's join request reads
 * that friend's "connect" value and hands it to InitBolt to connect.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Main script for achieving invite friends functionality
/// </summary>
public class Steam_GameInviteHandler : MonoBehaviour {


	private Callback<GameRichPresenceJoinRequested_t> m_GameRichPresenceJoinRequested;
	private CallResult<GameRichPresenceJoinRequested_t> m_GameRichPresenceJoinResult;

	private InitBolt initBoltScript;

	void Start() {

		if (!SteamManager.Initialized) {
			Destroy(this);
			return;
		}

		initBoltScript = FindObjectOfType<InitBolt>();
		if (initBoltScript == null) {
			// Disabling rather than destroying keeps the component in the scene but skips the
			// subscriptions below.
			enabled = false;
			return;
		}

		InitBolt.OnInitBoltStateChanged += OnInitializerStateChanged;
		SubscribeToCallbacks();
	}

	private void SubscribeToCallbacks() {
		m_GameRichPresenceJoinRequested = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
	}


	private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t pCallback) {
		if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STEAM)) {
			Debug.Log("SteamGameInviteHandler -> OnGameRichPresenceJoinRequested");
		}

		var connectMatch = SteamFriends.GetFriendRichPresence(pCallback.m_steamIDFriend, "connect");
		Debug.Log("Richpresence connect: " + connectMatch);
		initBoltScript.AttemptConnectionWithRichPressence(connectMatch);
	}

	private void OnInitializerStateChanged(InitBolt.InitBoltState initState) {

		switch (initState) {
			case InitBolt.InitBoltState.OnStartingSinglePlayerServer:
				RemoveConnectInfo();
				break;
			case InitBolt.InitBoltState.OnRunningOnlineServer:
			case InitBolt.InitBoltState.OnClientConnectedAndReady:
				SetConnectInfo();
				break;
		}
	}

	private void SetConnectInfo() {
		if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STEAM)) {
			Debug.Log("SteamGameInviteHandler -> SetConnectInfo");
		}
		if (BoltNetwork.IsServer) {
			// The server publishes the "host" entry of its custom room properties, while a client
			// publishes InitBolt.matchName instead.
			SteamFriends.SetRichPresence("connect", ((Dictionary<object, object>)InitBolt.ServerInfo.CustomRoomProperties)["host"].ToString());
		}
		else if (BoltNetwork.IsClient) {
			SteamFriends.SetRichPresence("connect", InitBolt.matchName);
		}
		SteamFriends.SetRichPresence("steam_player_group_size", "1");
	}

	private void RemoveConnectInfo() {
		SteamFriends.SetRichPresence("connect", "");
	}
}
