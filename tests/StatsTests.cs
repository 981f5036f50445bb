/*
 * Checks lifetime stats, achievements, match analytics and experience. Each test boots the game
 * against PlayerPrefs values saved beforehand, then drives it with input, direct body moves and
 * hand-built shots. Results are read three ways: static stat fields, the unlocked list filled by
 * the achievement event hooked in the constructor, and Steam stats and achievements read through
 * the Steamworks API. Logged captures console output around a call, so analytics events and faults
 * can be matched as text. Values must be saved before Boot for the load to see them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using Tanknarok.Analytics;
using Tanknarok.Progression;
using Tanknarok.Stats;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Achv = AchievementsAndStatsStrings.Achievements;
using Object = UnityEngine.Object;

// Lifetime stats, achievements and their copies on Steam, with PlayerPrefs in a folder of the test's own.
public class StatsTests : GameTest
{
    /// <summary>
    /// Filled from the constructor on, so boot-time unlocks such as participationaward are recorded
    /// too; several asserts expect that first entry.
    /// </summary>
    private readonly List<Achv> unlocked = new List<Achv>();

    public StatsTests()
    {
        Tanknarok_Achievements.OnUnlockAchievement += unlocked.Add;
    }

    /// <summary>
    /// Returns the out value of an integer Steam user stat looked up by its API name, such as
    /// "honks" or "kills".
    /// </summary>
    private static int SteamStat(string name)
    {
        SteamUserStats.GetStat(name, out int value);
        return value;
    }

    /// <summary>
    /// Steam names each achievement with an achv_ prefix on the enum name, so Achv.perfection is
    /// looked up as achv_perfection.
    /// </summary>
    private static bool SteamAchieved(Achv achievement)
    {
        SteamUserStats.GetAchievement("achv_" + achievement, out bool achieved);
        return achieved;
    }

    /// <summary>
    /// Written where the boot loads from: 499 saved honks come back as 499, so one honk makes 500.
    /// </summary>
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
        // Saved before Boot, so the scene's start loads 3 matches, 499 honks, 2 broken coin urns
        // and a stored boing unlock.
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
        // 499 + 1 honk = 500, half of the 1000 goal, so exactly one progress event carries (500,
        // 1000).
        Honk();
        Assert.Equal(500, Stats_Tank.honkCount);
        Assert.Equal(500, SteamStat("honks"));
        Assert.Equal((Achv.dedicatedhonker, 500u, 1000u), Assert.Single(progress));

        // Set straight to 999 so that one more honk reaches 1000; the 60-frame gap keeps the next
        // honk clear of the previous one's cooldown.
        Stats_Tank.honkCount = 999;
        EngineLoop.RunFrames(60);
        Honk();
        Assert.True(SteamAchieved(Achv.dedicatedhonker));

        // The scene loaded again saves the totals and unlocks, and starts again from the save
        // without a fault.
        Assert.DoesNotContain("at Tanknarok", Logged(Boot));
        // The reload saved the totals first: 1000 honks and the dedicatedhonker unlock, and the
        // urn count of 2 survives the round trip.
        Assert.Equal(1000, PlayerPrefs.GetInt(PlayerPrefsKeys.honkKey));
        Assert.Equal(1, PlayerPrefs.GetInt(Achv.dedicatedhonker.ToString()));
        Assert.Equal(1000, Stats_Tank.honkCount);
        Assert.Equal(2, Stats_InteractableCollider.GetStat(InteractableColliderType.URNE_COIN));
    }

    [Fact]
    public void HonksAndTheTankColourAreKeptOverUnitysQuitAndTheNextStart()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Press(0, RewiredInputStrings.lobbyChangeColorRight);
        for (int i = 0; i < 3; i++)
        {
            Honk();
            EngineLoop.RunFrames(10);
        }
        string colour = Scenes.TankList.GetTank(Players.PLAYER1).ColorKey;
        // After the engine quits, the 3 honks are already in PlayerPrefs.
        EngineLoop.Quit();
        Assert.Equal(3, PlayerPrefs.GetInt(PlayerPrefsKeys.honkKey));

        // The next start: a fresh engine and game, the same data folder.
        EngineLoop.Reset();
        // A fresh engine, then cleared game statics, then registered scenes before Boot, so the
        // honks and the colour seen afterwards come back through the saved data rather than
        // leftover values.
        ResetGameStatics();
        Scenes.Register();
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Assert.Equal(3, Stats_Tank.honkCount);
        // The chosen colour key differs from "red", and the rejoined tank gets that same key back.
        Assert.NotEqual("red", colour);
        Assert.Equal(colour, Scenes.TankList.GetTank(Players.PLAYER1).ColorKey);
    }

    // Moves a body there, as it would drive or fall, and runs frames for physics to see it.
    private static void MoveTo(Rigidbody body, Vector3 position)
    {
        body.position = position;
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void AMatchCountsItsMatchRoundsThemesAndPerfectGameAndEvaluatesEveryRoundForAchievements()
    {
        var statsSent = new List<AchievementsAndStatsStrings.Stats>();
        Tanknarok_Achievements.OnStatUpdated += (stat, value) => statsSent.Add(stat);
        // A limit of 2, set before Boot: two points to player two end the match after two rounds.
        Scenes.MaxScore.Variable = 2;
        Boot();
        var installs = new List<(int, Players)>();
        Stats_Weapon.OnInstallNewWeapon += (id, player) => installs.Add((id, player));
        StartMatch();
        Theme level = LevelManager.ActiveTheme;

        // Player 2 drives onto the powerup and picks up its weapon (a counted install), then wins the
        // round at full health without firing its cannon.
        Powerup powerup = Object.FindObjectOfType<Powerup>();
        // The spawned powerup is forced to the Explosive element, so driving onto it gives the
        // fixed install asserted next.
        powerup.SetPowerupType(Resources.Load<PowerupSpawnerElement>(AssetPathsUtil.powerupElements + "/Explosive"));
        MoveTo(Scenes.TankList.GetTank(Players.PLAYER2).Tank.GetComponent<Rigidbody>(), powerup.transform.position);
        Assert.Equal((18, Players.PLAYER2), installs[^1]);
        Kill(Players.PLAYER1);
        // The 700 frames cover the round end, load and countdown; the round has been evaluated,
        // adding healthy and myrighttriggeraintworkin after the boot's participationaward, while
        // no match is counted yet.
        EngineLoop.RunFrames(700);
        Assert.Equal(new[] { Achv.participationaward, Achv.healthy, Achv.myrighttriggeraintworkin }, unlocked);
        Assert.Equal(0, Stats_Game.matchesPlayed);

        // The final round is evaluated too; the match is local and perfect.
        Kill(Players.PLAYER1);
        EngineLoop.RunFrames(300);
        Assert.Equal(Theme.WINLOBBY, LevelManager.ActiveTheme);
        // healthy is raised once for each evaluated round, so two rounds give two entries.
        Assert.Equal(2, unlocked.FindAll(achv => achv == Achv.healthy).Count);
        Assert.Equal((1, 1, 0, 1), (Stats_Game.matchesPlayed, Stats_Game.localMatchesPlayed, Stats_Game.onlineMatchesPlayed, Stats_Game.perfectMatches));
        Assert.Contains(Achv.perfection, unlocked);
        Assert.DoesNotContain(Achv.ihavefriends, unlocked);
        // Themes are listed in the order the match touched them: the lobby it started from, the
        // level and the win lobby.
        Assert.Equal(new[] { Theme.MAINLOBBY, level, Theme.WINLOBBY }, Stats_Game.themesPlayed);
        Assert.Single(statsSent, stat => stat == AchievementsAndStatsStrings.Stats.local_matches_played);

        // Steam gets the unlocks and the stats.
        Assert.True(SteamAchieved(Achv.perfection));
        Assert.True(SteamAchieved(Achv.healthy));
        // Two rounds were played; Steam holds that count and the one local match.
        Assert.Equal(2, SteamStat("rounds_played"));
        Assert.Equal(1, SteamStat("local_matches_played"));
    }

    [Fact]
    public void QuittingToTheLobbyMidMatchCreditsNoOneWithTheRoundOrTheMatch()
    {
        Boot();
        StartMatch();
        // The quit comes mid-round, so neither the round nor the match is evaluated and only the
        // boot's participationaward is unlocked.
        OptionsMenu.OnQuitToLobby();
        EngineLoop.RunFrames(60);
        Assert.Equal(Theme.MAINLOBBY, LevelManager.ActiveTheme);
        Assert.Equal(new[] { Achv.participationaward }, unlocked);
    }

    // A main-cannon shell of the player whose impacts are given, as its explosion would find them.
    private static void Shot(Players shooter, params (string victim, bool deadly)[] impacts)
    {
        BaseShot shell = new GameObject("Shell").AddComponent<BaseShot>();
        new ShotInfo(shell, shooter, WeaponFireType.SINGLE_SHOT_SINGLE_AOE, 4, true);
        foreach (var (victim, deadly) in impacts)
        {
            // The last argument is the damage: one deadly impact adds 3 to damageDealt, as
            // asserted below.
            shell.impactData.Add(new ImpactData.SingleData(shooter, victim, deadly, 3));
        }
        // Destroying the shell is what turns its impacts into shot, hit, miss, damage and kill
        // counts.
        shell.DestroyShot(Vector3.zero);
    }

    [Fact]
    public void ShotsHitsDamageAndKillsAreCountedPerWeaponAndUnlockTheKillAchievements()
    {
        Boot();
        StartMatch();
        // One shot hitting nothing and one deadly hit: fired 2, barrel shots 2, hit 1, damage 3,
        // missed 1, kills 1.
        Shot(Players.PLAYER1);
        Shot(Players.PLAYER1, ("PLAYER2", true));
        Assert.Equal((2, 2, 1, 3, 1), (Stats_Weapon.numberOfShotsFired, Stats_Weapon.numberOfBarrelShotsFired, Stats_Weapon.numberOfShotsHit,
            Stats_Weapon.damageDealt, Stats_Weapon.numberOfShotsMissed));
        Assert.Equal(1, Stats_Weapon.numberOfKills);
        Assert.Equal(1, Stats_Weapon.GetKilledByWeaponStat(4));
        Assert.Equal(1, SteamStat("kills"));
        Assert.Contains(Achv.flawless, unlocked);

        // Player two kills player one, player one kills player two three times and then hits
        // itself: 1 + 1 + 3 + 1 = 6 kills, the self-hit included.
        Shot(Players.PLAYER2, ("PLAYER1", true));
        Shot(Players.PLAYER1, ("PLAYER2", true));
        Shot(Players.PLAYER1, ("PLAYER2", true));
        Shot(Players.PLAYER1, ("PLAYER2", true));
        Shot(Players.PLAYER1, ("PLAYER1", true));
        // Every local tank's kills count, player 2's too.
        Assert.Equal(6, Stats_Weapon.numberOfKills);
        Assert.Equal(6, SteamStat("kills"));
        Assert.Contains(Achv.sweetrevenge, unlocked);
        Assert.Contains(Achv.tankstermination, unlocked);
        Assert.Contains(Achv.tanktastic, unlocked);
        Assert.Contains(Achv.waitwhat, unlocked);
        Assert.True(SteamAchieved(Achv.waitwhat));
    }

    [Fact]
    public void AKrokogatorsDeadlyBiteIsItsEggWeaponsKillOnTheKrokogatorStatAndAchievement()
    {
        // 19 saved kills plus the bite below make 20, the count asserted on the stat and on Steam,
        // together with the achievement.
        Saved("Krokogator", 19);
        Boot();
        StartMatch();
        TankShooting shooting = Scenes.TankList.GetTank(Players.PLAYER1).Tank.GetComponent<TankShooting>();
        shooting.SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/Krokogator"));
        EngineLoop.RunFrames(40);
        // The second tank stands six units ahead of the add-on, beyond where the egg lands.
        TankBehaviour victim = Scenes.TankList.GetTank(Players.PLAYER2).Tank;
        Vector3 ahead = shooting.CurrentAddonWeapon.Weapon.SpawnPoint.forward;
        ahead.y = 0;
        // Flattened and normalized, so the victim stands six units off on the ground.
        victim.RigidBody.position = shooting.transform.position + ahead.normalized * 6f;
        shooting.FireAddonWeapon();

        // The hatched creature chases the second tank, stops against it and bites it down.
        for (int frame = 0; frame < 1800 && victim.TankProperties.Health > 0; frame++)
        {
            EngineLoop.RunFrame();
        }
        // The kill stat for weapon id 24 is read from the saved "Krokogator" value, so it goes
        // from 19 to 20 with this bite.
        Assert.Equal((0, 20, 20), (victim.TankProperties.Health, Stats_Weapon.GetKilledByWeaponStat(24), SteamStat("kills_krokogator")));
        Assert.Contains(Achv.krokogatordundee, unlocked);
    }

    [Fact]
    public void BrokenInteractablesCountForTheLocalTankThatBrokeThem()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Rigidbody tank = Scenes.TankList.GetTank(Players.PLAYER1).Tank.GetComponent<Rigidbody>();
        Vector3 urn = new Vector3(10, 0, -8);
        Vector3 outhouse = new Vector3(14, 0, -8);
        foreach ((InteractableColliderType type, Vector3 position) in new[] { (InteractableColliderType.URNE_COIN, urn), (InteractableColliderType.OUTHOUSE, outhouse) })
        {
            GameObject thing = new GameObject(type.ToString());
            thing.transform.position = position;
            thing.AddComponent<BoxCollider>();
            InteractableCollider interactable = thing.AddComponent<InteractableCollider>();
            // Both private fields are set by name, so the hand-built collider counts its type like
            // a placed one.
            Set(interactable, "countStat", true);
            Set(interactable, "statType", type);
        }

        // The tank runs into the urn, a rock falls on it, the tank runs into the outhouse.
        MoveTo(tank, urn);
        GameObject rock = new GameObject("Rock");
        rock.AddComponent<BoxCollider>();
        // The rock lands on the urn's spot after the tank has broken the urn; the count stays 1,
        // so only the tank's break is counted.
        MoveTo(rock.AddComponent<Rigidbody>(), urn + Vector3.up);
        MoveTo(tank, outhouse);
        Assert.Equal(1, Stats_InteractableCollider.GetStat(InteractableColliderType.URNE_COIN));
        Assert.Equal(1, SteamStat("coin_urnes_broken"));
        // Breaking the outhouse unlocks ohpoop, and Steam records it too.
        Assert.Contains(Achv.ohpoop, unlocked);
        Assert.True(SteamAchieved(Achv.ohpoop));
    }

    [Fact]
    public void SteamGivesTheNameAvatarRichPresenceAndOverlayOpenings()
    {
        var names = new List<string>();
        // Hooked before Boot, so the name set by the boot's info object is caught.
        Steam_MySteamInfo.OnNickNameSet += names.Add;
        int homePresses = 0;
        PlatformCallbackHandler.OnHomeButtonPressed += () => homePresses++;
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Assert.Equal(new[] { "Player" }, names);
        Assert.Equal("Player", Steam_MySteamInfo.nickname);
        // The avatar is built from Steam's image of the player.
        Assert.NotNull(Steam_MySteamInfo.avatar);
        Assert.Equal("#Status_InLocalGame", SteamFriends.GetFriendRichPresence(SteamUser.GetSteamID(), "steam_display"));

        // A second info object leaves the name alone.
        new GameObject("Steam Info").AddComponent<Steam_MySteamInfo>();
        EngineLoop.RunFrame();
        Assert.Single(names);

        // The overlay opening counts as the home button, its closing does not.
        Callback<GameOverlayActivated_t>.Raise(new GameOverlayActivated_t { m_bActive = 1 });
        Callback<GameOverlayActivated_t>.Raise(new GameOverlayActivated_t { m_bActive = 0 });
        Assert.Equal(1, homePresses);
    }

    // Runs the frames with the log captured and gives it.
    private static string Logged(Action run)
    {
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        // Output goes into the writer; the finally puts back the previous writer even if run
        // throws, so a failing assert does not leave later output captured.
        Console.SetOut(log);
        try
        {
            run();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Fact]
    public void AMatchsRoundsAreRecordedReportedToAFileAndEarnExperienceShownAfterwards()
    {
        MatchData match = null;
        Analytics_Manager.OnMatchDataRegistered += data => match = data;
        ExperienceData experience = null;
        Scenes.MaxScore.Variable = 2;
        Boot();
        Object.FindObjectOfType<ExperienceManager>().OnExperienceGathered += data => experience = data;
        StartMatch();
        // Player two's shot kills player one with weapon 4, the only player kill counted; the Kill
        // calls decide the rounds: player two wins, then player one, then player two again,
        // reaching the limit of 2 after three rounds.
        Shot(Players.PLAYER2, ("PLAYER1", true));
        Kill(Players.PLAYER1);
        EngineLoop.RunFrames(700);
        Kill(Players.PLAYER2);
        EngineLoop.RunFrames(700);
        // Only the final round runs inside the capture, and the match_data event appears in that
        // output.
        string log = Logged(() =>
        {
            Kill(Players.PLAYER1);
            EngineLoop.RunFrames(300);
        });

        Assert.Contains("Analytics event match_data: [match_duration, ", log);
        Assert.False(match.onlineMatch);
        Assert.Equal(3, match.roundsPlayed);
        Assert.Equal(new[] { Players.PLAYER2, Players.PLAYER1, Players.PLAYER2 }, match.GetAllRoundData().ConvertAll(round => round.winner));
        Assert.Equal(Players.PLAYER2, match.winner);
        Assert.Equal(1, match.playerKills);
        Assert.Equal(1, match.killsByWeapon[4]);
        // The match report is written as a text file in the test's own data folder.
        string report = File.ReadAllText(Path.Combine(DataFolder, "TANKNAROK_MatchData_0.txt"));
        Assert.Contains("Rounds played: 3", report);
        Assert.Contains("Score: 0 | 1 | 0 | 0", report);
        Assert.Contains("1 kills with weapon Main (id 4)", report);

        // One kill gives 50 experience; the time part is what GetTimeXP gives for the recorded
        // match duration.
        Assert.Equal((150, 300, 50, ExperienceBank.GetTimeXP(match.duration), 0), (experience.matchFinished, experience.firstMatchOfTheDay,
            experience.kill, experience.time, experience.matchWon));
        // After 180 more frames, the shown experience text ends with the same total the data
        // gives.
        EngineLoop.RunFrames(180);
        Assert.EndsWith("Total: <color=yellow>+ " + experience.GetTotal() + "XP</color>", GameObject.Find("Experience Text").GetComponent<TMPro.TMP_Text>().text);
    }

    // Player one's tank moved onto a lobby pad, standing there while the pad's triggers see it.
    private static void StandOnPad(Network_ModeSelection.SelectionMode mode)
    {
        Network_ModeSelection pad = Array.Find(Object.FindObjectsOfType<Network_ModeSelection>(), each => each.Mode == mode);
        MoveTo(Scenes.TankList.GetTank(Players.PLAYER1).Tank.GetComponent<Rigidbody>(), pad.transform.position);
        EngineLoop.RunFrames(70);
    }

    [Fact]
    public void TheOnlineMenuChoiceAndTheQuickJoinsWaitAreReported()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        // Entering the online lobby starts the menu whose choice, QUICK, is reported once the
        // quick pad is chosen.
        StandOnPad(Network_ModeSelection.SelectionMode.ENTERONLINELOBBY);
        EngineLoop.RunFrames(60);
        string log = Logged(() =>
        {
            StandOnPad(Network_ModeSelection.SelectionMode.QUICK);
            EngineLoop.RunFrames(120);
            Press(0, RewiredInputStrings.onlineCancel);
            EngineLoop.RunFrames(5);
        });
        // The regexes pin only the whole seconds: 1 for the menu choice, 2 for the quick-join wait
        // ended by cancel.
        Assert.Matches("Analytics event result_ingame_online_menu: \\[result, QUICK\\], \\[time_spent, 1\\.", log);
        Assert.Matches("Analytics event result_quick_join: \\[result, quit\\], \\[time_spent, 2\\.", log);
    }
}
