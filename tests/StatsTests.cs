using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using Tanknarok.Stats;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Achv = AchievementsAndStatsStrings.Achievements;
using Object = UnityEngine.Object;

// Lifetime stats, achievements and their copies on Steam, with PlayerPrefs in a folder of the test's own.
public class StatsTests : GameTest, IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "stats-" + Guid.NewGuid());
    private readonly List<Achv> unlocked = new List<Achv>();

    public StatsTests()
    {
        Application.persistentDataPath = folder;
        Tanknarok_Achievements.OnUnlockAchievement += unlocked.Add;
    }

    void IDisposable.Dispose()
    {
        Dispose();
        Directory.Delete(folder, true);
    }

    private static int SteamStat(string name)
    {
        SteamUserStats.GetStat(name, out int value);
        return value;
    }

    private static bool SteamAchieved(Achv achievement)
    {
        SteamUserStats.GetAchievement("achv_" + achievement, out bool achieved);
        return achieved;
    }

    private static void Saved(string key, int value)
    {
        PlayerPrefsUtils.SetInt(key, value);
    }

    private static void Honk()
    {
        Press(0, RewiredInputStrings.tankHonk);
        EngineLoop.RunFrames(3);
    }

    [Fact]
    public void LifetimeStatsLoadWhenTheSceneStartsAndAreSavedWhenItGoesAlsoOnASecondStart()
    {
        var progress = new List<(Achv, uint, uint)>();
        Tanknarok_Achievements.OnShowAchievementProgression += (achv, at, goal) => progress.Add((achv, at, goal));
        Saved(PlayerPrefsKeys.matchesPlayedKey, 3);
        Saved(PlayerPrefsKeys.honkKey, 499);
        Saved("URNE_COIN", 2);
        Saved(Achv.boing.ToString(), 1);
        Boot();
        Assert.Equal(3, Stats_Game.matchesPlayed);
        Assert.Equal(2, Stats_InteractableCollider.GetStat(InteractableColliderType.URNE_COIN));
        Assert.Contains(Achv.participationaward, unlocked);
        Assert.True(SteamAchieved(Achv.participationaward));

        // Honks count for local tanks; a total of exactly 500 shows progress, 1000 unlocks.
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Honk();
        Assert.Equal(500, Stats_Tank.honkCount);
        Assert.Equal(500, SteamStat("honks"));
        Assert.Equal((Achv.dedicatedhonker, 500u, 1000u), Assert.Single(progress));

        Stats_Tank.honkCount = 999;
        EngineLoop.RunFrames(60);
        Honk();
        Assert.True(SteamAchieved(Achv.dedicatedhonker));

        // The scene loaded again saves the totals and unlocks, and starts again from the save
        // without a fault.
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        Boot();
        Console.SetOut(console);
        Assert.DoesNotContain("at Tanknarok", log.ToString());
        Assert.Equal(1000, PlayerPrefs.GetInt(PlayerPrefsKeys.honkKey));
        Assert.Equal(1, PlayerPrefs.GetInt(Achv.dedicatedhonker.ToString()));
        Assert.Equal(1000, Stats_Tank.honkCount);
        Assert.Equal(2, Stats_InteractableCollider.GetStat(InteractableColliderType.URNE_COIN));
    }
}
