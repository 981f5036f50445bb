using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Main script for collecting and holding the getter, setter of local steam player.
/// Subscribers of OnNickNameSet should get nickname once and not assign it directly to the stored string variable
/// </summary>
public class Steam_MySteamInfo : MonoBehaviour {

	#region Static

	private static Steam_MySteamInfo script;

	public static string nickname;
	public static Sprite avatar;
	public static System.Action<string> OnNickNameSet;

	public static System.Action<Sprite> OnAvatarSet;

	#endregion Static

	void Start() {
		// Deactivates the whole GameObject, not just this component.
		if (!SteamManager.Initialized) { //disable functionality if player is not authenticated
			this.gameObject.SetActive(false);
			return;
		}

		if (script == null) {
			script = this;
		}
		else {
			// A duplicate destroys itself and leaves the static nickname and avatar alone.
			Destroy(this);
			return;
		}

		SetNickName();
		StartCoroutine(FindAvatar(SteamUser.GetSteamID()));
	}


	/// <summary>
	/// Fetch steam name and set nickname string
	/// </summary>
	private void SetNickName() {
		nickname = SteamFriends.GetPersonaName();
		if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STEAM)) {
			Debug.Log("<color=magenta>Setting Steam name: </color>" + nickname);
		}
		OnNickNameSet?.Invoke(nickname);
	}

	/// <summary>
	/// Coroutine way of fetching steam avatar and store it as a Sprite
	/// </summary>
	IEnumerator FindAvatar(CSteamID steamID) {

		int avatarInt = SteamFriends.GetLargeFriendAvatar(steamID);
		// -1 means Steam is still loading the avatar, so poll once per frame until a handle
		// arrives.
		while (avatarInt == -1) {
			yield return null;
			avatarInt = SteamFriends.GetLargeFriendAvatar(steamID);
		}

		// May be null if the handle is 0 or the image has no size; listeners must allow for a null
		// sprite.
		avatar = Steam_CustomUtilities.GetPeronaAvatar(avatarInt);
		OnAvatarSet?.Invoke(avatar);
	}


}
