/*
 * Drives the game from boot through lobby joins, a started match, its rounds and the win lobby. It
 * checks tank lists, themes, scores and loop states after fixed numbers of engine frames. The
 * constructor hooks the init-state and loop-state events into two lists, so each test can compare
 * the whole sequence of states it saw. The init hook goes on before Boot, and the loop hook after
 * it, once a GameManager exists to be found. Each test starts from that booted lobby and moves it
 * on with input presses and frame counts.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Tanknarok.Analytics;
using Tanknarok.Progression;
using Tanknarok.Stats;
using UnityEngine;
using Xunit;
using Achv = AchievementsAndStatsStrings.Achievements;

public class StartTests : GameTest
{
    /// <summary>
    /// Every init state raised since before Boot, in order, so the first entry is the INITIALIZING
    /// state of the boot itself.
    /// </summary>
    private readonly List<GameInitializer.InitState> initStates = new List<GameInitializer.InitState>();
    /// <summary>
    /// Loop states raised after Boot; tests compare this whole list, so a started match must show
    /// exactly its five states in order.
    /// </summary>
    private readonly List<GameLoopState> loopStates = new List<GameLoopState>();

    public StartTests()
    {
        GameInitializer.OnInitStateChanged += initStates.Add;
        Boot();
        UnityEngine.Object.FindObjectOfType<GameManager>().OnGameLoopStateChanged += loopStates.Add;
    }

    [Fact]
    public void BootWaitsForAnInputThenALocalTankJoinsTheLobby()
    {
        Assert.Equal(GameInitializer.InitState.WAITING_TO_START, initStates[^1]);
        Assert.Empty(Scenes.TankList.Variable);

        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);

        // The join moves the boot on through STARTING_GAME to STARTED, and the first local tank
        // stands at the main lobby's spawn (-6, 0, -4).
        Assert.Equal(new[] { GameInitializer.InitState.INITIALIZING, GameInitializer.InitState.WAITING_TO_START,
            GameInitializer.InitState.STARTING_GAME, GameInitializer.InitState.STARTED }, initStates);
        Assert.Equal(Players.PLAYER1, Assert.Single(Scenes.TankList.Variable).Player);
        Assert.Equal(new List<Players> { Players.PLAYER1 }, Scenes.TankList.LocalPlayers);
        Assert.Equal(Theme.MAINLOBBY, LevelManager.ActiveTheme);
        Assert.Equal(new Vector3(-6, 0, -4), Scenes.TankList.Variable[0].Tank.transform.position);
    }

    [Fact]
    public void ASecondPlayerJoinsAndLeavesByHoldingLeave()
    {
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Press(1, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(5);
        Assert.Equal(2, Scenes.TankList.count);

        // Leave must be held: the tank is still there after 50 frames and gone after 70.
        ReInput.players.GetPlayer(1).Press(RewiredInputStrings.lobbyLeave);
        EngineLoop.RunFrames(50);
        Assert.Equal(2, Scenes.TankList.count);
        EngineLoop.RunFrames(20);

        Assert.Equal(1, Scenes.TankList.count);
        Assert.Equal(Players.PLAYER1, Assert.Single(Scenes.TankList.Variable).Player);
    }

    [Fact]
    public void AllReadyLoadsALevelAndTheCountdownEndsInPlaying()
    {
        StartMatch();

        Assert.NotEqual(Theme.MAINLOBBY, LevelManager.ActiveTheme);
        Assert.Equal(GameState.PLAYING, GameManager.gameState);
        // The lobby is left like a finished round, so the sequence begins at ENDING_ROUND before
        // the level loads and counts down.
        Assert.Equal(new[] { GameLoopState.ENDING_ROUND, GameLoopState.LOADING_NEXT, GameLoopState.WAITING_FOR_PLAYERS,
            GameLoopState.COUNTING_DOWN, GameLoopState.PLAYING }, loopStates);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PowerupSpawn>());
        Assert.Equal(new Vector3(12, 0, 8), Scenes.TankList.GetTank(Players.PLAYER2).Tank.transform.position);
        Assert.All(Scenes.TankList.Variable, tank => Assert.True(tank.Tank.gameObject.activeSelf));
    }

    [Fact]
    public void ATankDestroyedEndsTheRoundWithAPointToTheOther()
    {
        StartMatch();
        Kill(Players.PLAYER1);
        EngineLoop.RunFrames(120);

        // Scores are indexed by player slot: player one's death gives player two the point at
        // index 1.
        Assert.Equal(new List<int> { 0, 1, 0, 0 }, Scenes.Scores.Variable);
        Assert.Equal(GameLoopState.LOADING_NEXT, GameManager.gameLoopState);
        // The 600 further frames cover the load and countdown; with the match limit not reached,
        // the next round plays in a level rather than the win lobby.
        EngineLoop.RunFrames(600);
        Assert.Equal(GameLoopState.PLAYING, GameManager.gameLoopState);
        Assert.NotEqual(Theme.WINLOBBY, LevelManager.ActiveTheme);
    }

    [Fact]
    public void MaxScoreLeadsToTheWinLobbyWithTheFinalScores()
    {
        StartMatch();
        // Set in local play, as the options menu does: a local start restores the local limits.
        Scenes.MaxScore.Variable = 1;
        // With the limit at 1, player one's single point ends the match and leads to the win
        // lobby.
        Kill(Players.PLAYER2);
        EngineLoop.RunFrames(300);

        Assert.Equal(Theme.WINLOBBY, LevelManager.ActiveTheme);
        Assert.Equal(new[] { (Players.PLAYER1, 1), (Players.PLAYER2, 0) },
            Scenes.Scores.FinalScoreRecord.GetScores().ConvertAll(score => (score.playerID, score.score)));
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<ScoreBoard>().Length);

        // The win lobby is a lobby again: ready-up there starts the next match.
        ReadyUp();
        Assert.NotEqual(Theme.WINLOBBY, LevelManager.ActiveTheme);
        Assert.Equal(new List<int> { 0, 0, 0, 0 }, Scenes.Scores.Variable);
    }

    [Fact]
    public void FiveKillsWithTheMainGunWinTheMatchWithTheirStatsStreakMatchDataAndExperience()
    {
        List<Achv> unlocked = new List<Achv>();
        Tanknarok_Achievements.OnUnlockAchievement += unlocked.Add;
        MatchData match = null;
        Analytics_Manager.OnMatchDataRegistered += data => match = data;
        ExperienceData experience = null;
        UnityEngine.Object.FindObjectOfType<ExperienceManager>().OnExperienceGathered += data => experience = data;
        StartMatch();
        TankBehaviour shooter = Scenes.TankList.GetTank(Players.PLAYER1).Tank;
        TankBehaviour target = Scenes.TankList.GetTank(Players.PLAYER2).Tank;

        for (int round = 1; round <= 5; round++)
        {
            // Player two stands ten units ahead of player one's turret; player one holds fire until it is destroyed.
            Vector3 ahead = shooter.GetComponent<TankShooting>().Turret.forward;
            // Flattening keeps the target on the ground plane, and normalizing after that keeps
            // the distance at ten even when the turret tilts.
            ahead.y = 0;
            target.RigidBody.position = shooter.transform.position + ahead.normalized * 10f;
            ReInput.players.GetPlayer(0).Press(RewiredInputStrings.tankShootBarrel);
            EngineLoop.RunFrames(100);
            ReInput.players.GetPlayer(0).Release(RewiredInputStrings.tankShootBarrel);
            EngineLoop.RunFrames(120);
            // Each round adds one point to player one only; the 500 frames after it cover the load
            // and countdown into the next round.
            Assert.Equal(new List<int> { round, 0, 0, 0 }, Scenes.Scores.Variable);
            EngineLoop.RunFrames(500);
        }

        Assert.Equal(Theme.WINLOBBY, LevelManager.ActiveTheme);
        // Weapon id 4 is the one the match report names Main; five kills with it reach all three
        // kill achievements, and the match data and the experience count the same five.
        Assert.Equal((5, 5), (Stats_Weapon.numberOfKills, Stats_Weapon.GetKilledByWeaponStat(4)));
        Assert.Equal(new[] { true, true, true }, new[] { Achv.tanktastic, Achv.tankredible, Achv.tanktastrophy }.Select(unlocked.Contains));
        Assert.Equal((5, Players.PLAYER1, 5), (match.roundsPlayed, match.winner, match.killsByWeapon[4]));
        Assert.Equal(5 * ExperienceBank.kill, experience.kill);
    }
}
