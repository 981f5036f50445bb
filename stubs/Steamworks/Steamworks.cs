// Stand-in for Steamworks.NET: stats, achievements and rich presence kept in memory; answers to calls arrive as callbacks on the next frame; every avatar is one blank image.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t appId)
        {
            m_GameID = appId.m_AppId;
        }

        public static explicit operator ulong(CGameID id) => id.m_GameID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<DispatchDelegate> registered = new List<DispatchDelegate>();

        static Callback()
        {
            EngineLoop.Resetting += registered.Clear;
        }

        /// <summary>
        /// Handlers stay registered until the loop resets; the returned object holds nothing and
        /// cannot unregister one, unlike the Steamworks.NET Callback.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func)
        {
            registered.Add(func);
            return new Callback<T>();
        }

        // Host and tests: delivers a callback to every registered handler now.
        public static void Raise(T param)
        {
            foreach (DispatchDelegate func in registered.ToArray())
            {
                func(param);
            }
        }

        internal static void RaiseNextFrame(T param)
        {
            SteamUtils.nextFrame.Add(() => Raise(param));
        }
    }

    /// <summary>
    /// No members here; the Steamworks.NET CallResult&lt;T&gt; is set with an API call handle and
    /// runs its handler when that call completes.
    /// </summary>
    public sealed class CallResult<T> where T : struct
    {
    }

    public static class SteamUtils
    {
        internal static List<Action> nextFrame = new List<Action>();

        static SteamUtils()
        {
            EngineLoop.BeforeUpdate += () =>
            {
                Action[] due = nextFrame.ToArray();
                nextFrame.Clear();
                foreach (Action raise in due)
                {
                    try
                    {
                        raise();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            };
            EngineLoop.Resetting += nextFrame.Clear;
        }

        /// <summary>
        /// Always 1 here, whatever app is running.
        /// </summary>
        public static AppId_t GetAppID() => new AppId_t(1);

        // The one image here: every user's avatar, blank (all bytes 0) and 64 x 64, as missing art is a blank placeholder.
        internal const int avatarImage = 1;
        private const uint avatarSize = 64;

        public static bool GetImageSize(int image, out uint width, out uint height)
        {
            width = image == avatarImage ? avatarSize : 0;
            height = width;
            return width > 0;
        }

        public static bool GetImageRGBA(int image, byte[] dest, int destBufferSize)
        {
            if (image != avatarImage || destBufferSize < avatarSize * avatarSize * 4)
            {
                return false;
            }
            Array.Clear(dest, 0, destBufferSize);
            return true;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(1);
    }

    public static class SteamFriends
    {
        private static readonly Dictionary<(ulong, string), string> richPresence = new Dictionary<(ulong, string), string>();

        static SteamFriends()
        {
            EngineLoop.Resetting += richPresence.Clear;
        }

        public static string GetPersonaName() => "Player";

        public static int GetLargeFriendAvatar(CSteamID friend) => SteamUtils.avatarImage;

        public static bool SetRichPresence(string key, string value)
        {
            richPresence[(SteamUser.GetSteamID().m_SteamID, key)] = value;
            return true;
        }

        public static string GetFriendRichPresence(CSteamID friend, string key)
        {
            return richPresence.TryGetValue((friend.m_SteamID, key), out string value) ? value : "";
        }

        // No overlay here; GameOverlayActivated_t comes only when a test raises it.
        public static void ActivateGameOverlayToWebPage(string url)
        {
        }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        private static readonly HashSet<string> achieved = new HashSet<string>();

        static SteamUserStats()
        {
            EngineLoop.Resetting += () =>
            {
                stats.Clear();
                achieved.Clear();
            };
        }

        private static ulong GameID => (ulong)new CGameID(SteamUtils.GetAppID());

        public static bool RequestCurrentStats()
        {
            Callback<UserStatsReceived_t>.RaiseNextFrame(new UserStatsReceived_t { m_nGameID = GameID });
            return true;
        }

        public static bool StoreStats()
        {
            Callback<UserStatsStored_t>.RaiseNextFrame(new UserStatsStored_t { m_nGameID = GameID });
            return true;
        }

        /// <summary>
        /// Any name is accepted and stored; Steam returns false for a stat the app does not define
        /// or before the stats have been received.
        /// </summary>
        public static bool SetStat(string name, int data)
        {
            stats[name] = data;
            return true;
        }

        public static bool GetStat(string name, out int data) => stats.TryGetValue(name, out data);

        public static bool ResetAllStats(bool achievementsToo)
        {
            stats.Clear();
            if (achievementsToo)
            {
                achieved.Clear();
            }
            return true;
        }

        /// <summary>
        /// Returns true for any name; Steam returns false for an achievement the app does not
        /// define.
        /// </summary>
        public static bool GetAchievement(string name, out bool achievedNow)
        {
            achievedNow = achieved.Contains(name);
            return true;
        }

        public static bool SetAchievement(string name)
        {
            achieved.Add(name);
            return true;
        }

        public static bool ClearAchievement(string name)
        {
            achieved.Remove(name);
            return true;
        }

        // Steam would show a progress pop-up; nothing is shown here.
        public static bool IndicateAchievementProgress(string name, uint currentProgress, uint maxProgress) => true;
    }
}
