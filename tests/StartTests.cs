using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    private readonly List<GameInitializer.InitState> initStates = new List<GameInitializer.InitState>();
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

        Assert.Equal(new List<int> { 0, 1, 0, 0 }, Scenes.Scores.Variable);
        Assert.Equal(GameLoopState.LOADING_NEXT, GameManager.gameLoopState);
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
}
