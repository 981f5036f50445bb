/*
 * Holds the local player's nickname and avatar in static fields filled by Steam profile events,
 * with random fallback names for players and NPCs.
 */
using UnityEngine;

public class UserInfoManager : MonoBehaviour
{
    public Platform platform;

    public enum Platform
    {
        STEAM
    }

    /// <summary>
    /// Until SetNickName runs, GetNickname returns a random fallback name on each call.
    /// </summary>
    private static string nickname = "";
    private static readonly string[] nicknames = new string[]
    {
        "Horatio", "Boggy B", "Nonce", "Spadge", "Helmut", "Sop", "Babe", "Spratt", "Beefy", "Mustard",
    };

    private static readonly string[] npcnames = new string[]
    {
        "Screwdriver", "Fungus", "Loaf", "Schneider", "Soup", "Mallard", "Winslow", "Debug", "Cheeseburger", "TeaDrinker", "Hammertime", "Mike", "Git", "Pillow", "Buster",
        "Lump", "Bernadotte"
    };

    private static Sprite avatar;

    private void Awake()
    {
        // Only STEAM subscribes; OnDestroy removes the same handlers, while the static values
        // remain.
        switch (platform)
        {
            case Platform.STEAM:
                Steam_MySteamInfo.OnNickNameSet += SetNickName;
                Steam_MySteamInfo.OnAvatarSet += SetAvatar;
                break;
        }
    }

    private void OnDestroy()
    {
        switch (platform)
        {
            case Platform.STEAM:
                Steam_MySteamInfo.OnNickNameSet -= SetNickName;
                Steam_MySteamInfo.OnAvatarSet -= SetAvatar;
                break;
        }
    }

    private void SetNickName(string newNickname)
    {
        nickname = newNickname;
    }

    public static string GetNickname()
    {
        if (nickname != "")
        {
            return nickname;
        }

        // Random.Range with ints excludes the maximum, so any index from 0 to Length-1 can come
        // back.
        return nicknames[UnityEngine.Random.Range(0, nicknames.Length)];
    }

    public static string GetNPCName()
    {
        return npcnames[UnityEngine.Random.Range(0, npcnames.Length)];
    }

    private void SetAvatar(Sprite newAvatar)
    {
        avatar = newAvatar;
    }

    public static Sprite GetAvatar()
    {
        // Null until the avatar event has fired.
        return avatar;
    }
}
