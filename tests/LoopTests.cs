/*
 * Each test drives the host's game through a simulated frame loop. It sets any static state it
 * needs (scores, prefs, feature level, pools) before Boot, feeds Rewired actions, keys or engine
 * events, and runs fixed numbers of frames. It then reads the scene back, often through private
 * fields named as strings to Get, so a renamed field breaks the test rather than the build. The
 * frame counts stand for timings inside the game, so each one bounds when a change must have
 * happened. LoopTest adds shared lookups for single scene objects and joined tanks on top of
 * GameTest.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using Tanknarok.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Reads and drives the host's scene for the loop's and the tank's tests.
public abstract class LoopTest : GameTest
{
    /// <summary>
    /// FindObjectOfType returns the first active loaded object of the type, or null when there is
    /// none, so callers that use the result straight away fail on a missing component.
    /// </summary>
    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>
    /// Looks the player up in the shared tank list with no check, so it only suits players that
    /// have already joined.
    /// </summary>
    protected static TankBehaviour Tank(Players player) => Scenes.TankList.GetTank(player).Tank;

    /// <summary>
    /// Presses join for pads 0 up to players - 1 and lets 30 frames pass after each press so that
    /// one join settles before the next; Join(2) joins pads 0 and 1, and Join(0) does nothing.
    /// </summary>
    protected static void Join(int players)
    {
        for (int i = 0; i < players; i++)
        {
            Press(i, RewiredInputStrings.lobbyJoin);
            EngineLoop.RunFrames(30);
        }
    }

}

// The match loop and the lobby as the host runs them: the start screen, scene hand-offs, rounds,
// levels, scores, lobby switching, pausing, migration, pools and the HUD.
public class LoopTests : LoopTest
{
    /// <summary>
    /// Before any input the loading screen shows the shaking press-any-key prompt with the cog
    /// idle; one frame after a join the prompt panel goes inactive and the loading-info panel is
    /// gone.
    /// </summary>
    [Fact]
    public void StartScreenPromptsForAKeyThenClearsOnStart()
    {
        Boot();
        GameInitializerUI ui = Find<GameInitializerUI>();
        LocalizedText info = Get<LocalizedText>(ui, "infoText");
        Assert.True(Get<GameObject>(ui, "loadingScreen").activeSelf);
        Assert.Equal("misc_pressanykey", info.textKey);
        Assert.True(info.GetComponent<MotorShake>().enabled);
        Assert.False(Get<bool>(Get<CanvasGroupAlphaAnimator>(ui, "cog"), "active"));

        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrame();
        Assert.False(Get<bool>(Get<CanvasGroupAlphaAnimator>(ui, "infoTextPanel"), "active"));
        // Compared with == null rather than Assert.Null because Unity's overloaded equality also
        // counts a destroyed object as null.
        Assert.True(Get<CanvasGroupAlphaAnimator>(ui, "loadingInfoPanel") == null);
    }

    /// <summary>
    /// Walks the private static list of FMOD event instances and returns true as soon as one has
    /// the given event path and its playing flag set; an empty list, or no match, gives false.
    /// </summary>
    private static bool MusicPlaying(string path)
    {
        // The per-instance state lives in a non-public nested type, so both its path and playing
        // fields are read by reflection from that type.
        Type state = typeof(FMOD.Studio.EventInstance).GetNestedType("State", BindingFlags.NonPublic);
        foreach (object instance in (System.Collections.IList)typeof(FMOD.Studio.EventInstance).GetField("all", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
        {
            if ((string)state.GetField("path").GetValue(instance) == path && (bool)state.GetField("playing").GetValue(instance))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The start-screen track plays alone at boot, and 30 frames after the first join the game
    /// track has replaced it.
    /// </summary>
    [Fact]
    public void TheStartScreenPlaysTheFirstTrackAndTheGameTrackTakesOverWhenTheGameStarts()
    {
        Boot();
        Assert.True(MusicPlaying("event:/Music/StartScreen"));
        Assert.False(MusicPlaying("event:/Music/Game"));

        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Assert.False(MusicPlaying("event:/Music/StartScreen"));
        Assert.True(MusicPlaying("event:/Music/Game"));
    }

    [Fact]
    public void TheSavedLanguageIsAppliedBeforeLobbyIntroLoads()
    {
        // Written before Boot so that startup finds the saved language, which must already be
        // current by the time the lobby intro is the active scene.
        PlayerPrefs.SetInt("game_language", (int)SystemLanguage.Norwegian);
        Boot();

        Assert.Equal(SystemLanguage.Norwegian, Localize.currentLanguage);
        Assert.Equal("Lobby Intro", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void IntroDelayedAndAsyncLoadersHandTheSceneOn()
    {
        // Three throwaway scenes are registered with factories: the intro names the delayed scene
        // as next, and the delayed loader is given a build index one past the active scene's,
        // which the test expects to resolve to the loading scene.
        SceneManager.RegisterScene("Loop Intro", () => Set(new GameObject("Loop Intro").AddComponent<IntroScreen>(), "nextScene", "Loop Delayed"));
        SceneManager.RegisterScene("Loop Delayed", () => Set(new GameObject("Loop Delayed").AddComponent<LoadSceneDelayed>(), "buildIndex",
            SceneManager.GetActiveScene().buildIndex + 1));
        SceneManager.RegisterScene("Loop Loading", () =>
        {
            // The panels root is built inactive so the step-by-step component added to it does not
            // wake until its panel child and the loader's field are set; SetActive(true) at the
            // end is what starts it.
            GameObject panels = new GameObject("Info Panels");
            panels.SetActive(false);
            GameObject panel = new GameObject("Panel");
            panel.transform.SetParent(panels.transform);
            Set(panel.AddComponent<InfoPanelElement>(), "visibleDuration", 3f);
            new GameObject("Loader").AddComponent<AsyncSceneLoader>();
            // The field name is spelled as the loader declares it.
            Set(Find<AsyncSceneLoader>(), "infoSeqeuence", panels.AddComponent<InfoPanelStepByStep>());
            panels.SetActive(true);
        });
        SceneManager.LoadScene("Loop Intro");
        EngineLoop.RunFrames(5);
        Assert.Equal("Loop Intro", SceneManager.GetActiveScene().name);

        Press(0, RewiredInputStrings.generalAction);
        // An action press on the intro hands over to the delayed scene within two frames.
        EngineLoop.RunFrames(2);
        Assert.Equal("Loop Delayed", SceneManager.GetActiveScene().name);
        // Still delayed 230 frames after arriving but loading by frame 250, which puts the delay's
        // end between those two checks.
        EngineLoop.RunFrames(230);
        Assert.Equal("Loop Delayed", SceneManager.GetActiveScene().name);
        EngineLoop.RunFrames(20);
        Assert.Equal("Loop Loading", SceneManager.GetActiveScene().name);

        Press(0, RewiredInputStrings.generalAction);
        // On the loading scene an action press hands over to the lobby intro within two frames.
        EngineLoop.RunFrames(2);
        Assert.Equal("Lobby Intro", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ATankKilledInTheLobbyRespawnsUnlessTheMatchIsStarting()
    {
        Boot();
        Join(2);
        TankBehaviour tank = Tank(Players.PLAYER1);
        tank.transform.position = new Vector3(3, 0, 3);
        Kill(Players.PLAYER1);
        // Killed at (3, 0, 3), the tank is still gone 55 frames later and back 30 frames after
        // that, at the lobby spawn (-6, 0, -4) with full health 5.
        EngineLoop.RunFrames(55);
        Assert.False(tank.gameObject.activeSelf);
        EngineLoop.RunFrames(30);
        Assert.True(tank.gameObject.activeSelf);
        Assert.Equal(new Vector3(-6, 0, -4), tank.transform.position);
        Assert.Equal(5, tank.TankProperties.Health);

        // All ready within the second after a death: the despawn cancels the pending respawn.
        Kill(Players.PLAYER1);
        Press(0, RewiredInputStrings.lobbyReadyUp);
        Press(1, RewiredInputStrings.lobbyReadyUp);
        EngineLoop.RunFrames(80);
        // Both ready presses come straight after the second death; 80 frames later the match is
        // loading its first level and the tank has not come back.
        Assert.Equal(GameLoopState.LOADING_NEXT, GameManager.gameLoopState);
        Assert.False(tank.gameObject.activeSelf);
    }

    [Fact]
    public void ATankDespawnedWhileItRespawnsStaysGone()
    {
        Boot();
        Join(2);
        TankBehaviour tank = Tank(Players.PLAYER1);
        Kill(Players.PLAYER1);
        // All ready 40 frames after the death: the despawn comes after the reset at one second,
        // while the respawn is under way.
        EngineLoop.RunFrames(40);
        Press(0, RewiredInputStrings.lobbyReadyUp);
        Press(1, RewiredInputStrings.lobbyReadyUp);
        EngineLoop.RunFrames(80);
        // Here the despawn comes while the respawn is already under way, yet the tank still ends
        // up inactive.
        Assert.Equal(GameLoopState.LOADING_NEXT, GameManager.gameLoopState);
        Assert.False(tank.gameObject.activeSelf);
    }

    [Fact]
    public void ReadyMarkersShowEachJoinedTanksStateAndHideDuringLevels()
    {
        Boot();
        Join(2);
        // Markers are keyed by player; only joined players' markers are active, so PLAYER2's is
        // active and PLAYER3's is not.
        var markers = Get<Dictionary<Players, ReadyUpIndicator>>(Find<ReadyUpUIContainer>(), "readyUpIndicators");
        Assert.True(Get<bool>(markers[Players.PLAYER2], "isActive"));
        Assert.False(Get<bool>(markers[Players.PLAYER3], "isActive"));

        Press(1, RewiredInputStrings.lobbyReadyUp);
        EngineLoop.RunFrame();
        Assert.True(markers[Players.PLAYER2].IsReady);
        Assert.False(markers[Players.PLAYER1].IsReady);
        // The marker follows its tank by standing at the tank's screen-space projection through
        // the main camera.
        Assert.Equal(Camera.main.WorldToScreenPoint(Tank(Players.PLAYER2).transform.position), markers[Players.PLAYER2].transform.position);

        Press(0, RewiredInputStrings.lobbyReadyUp);
        // Once both are ready, 400 frames are enough to leave the main lobby for a level, and the
        // lobby markers are then hidden.
        EngineLoop.RunFrames(400);
        Assert.NotEqual(Theme.MAINLOBBY, LevelManager.ActiveTheme);
        Assert.False(Get<bool>(markers[Players.PLAYER1], "isActive"));
    }

    [Fact]
    public void EveryFourLevelsTheThemeChanges()
    {
        Boot();
        List<Theme> levels = new List<Theme>();
        // The handler records each finished level load, so the level StartMatch loads is levels[0]
        // and each round's level follows it.
        LevelManager.OnLevelFinishLoading += (theme, level) => levels.Add(theme);
        StartMatch();
        for (int round = 0; round < 4; round++)
        {
            // Kills alternate between PLAYER1 and PLAYER2 so one kill ends each round; 420 frames
            // covers the round end and the next load.
            Kill(round % 2 == 0 ? Players.PLAYER1 : Players.PLAYER2);
            EngineLoop.RunFrames(420);
        }

        // One start plus four rounds gives five loads: loads 0 to 3 share a theme and load 4
        // brings a new one, while play goes on.
        Assert.Equal(5, levels.Count);
        Assert.All(levels.GetRange(1, 3), theme => Assert.Equal(levels[0], theme));
        Assert.NotEqual(levels[0], levels[4]);
        Assert.Equal(GameLoopState.PLAYING, GameManager.gameLoopState);
    }

    [Fact]
    public void TheCountdownCountsThreeTwoOneWhileTankInputIsBlocked()
    {
        Boot();
        Join(2);
        Press(0, RewiredInputStrings.lobbyReadyUp);
        Press(1, RewiredInputStrings.lobbyReadyUp);
        TMP_Text countdown = Get<TMP_Text>(Find<CountdownUI>(), "countdownText");
        List<string> shown = new List<string>();
        // The move axis is held from before the countdown, so any movement before the end would
        // show that input was not blocked.
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveHorizontal, 1);
        // Runs until the state is PLAYING and the frame count has reached 100, collecting each new
        // countdown text while the text is active and checking that tank input is blocked at each
        // one.
        while (GameManager.gameLoopState != GameLoopState.PLAYING || EngineLoop.FrameCount < 100)
        {
            EngineLoop.RunFrame();
            if (countdown.gameObject.activeSelf && !shown.Contains(countdown.text))
            {
                shown.Add(countdown.text);
                Assert.True(Tank(Players.PLAYER1).TankProperties.TankInput.InputStrategy.InputBlock);
            }
        }
        Vector3 start = Tank(Players.PLAYER1).transform.position;
        Assert.Equal(new[] { "3", "2", "1" }, shown);
        Assert.False(countdown.gameObject.activeSelf);

        // A second of frames after the countdown, input is unblocked and the held axis has moved
        // the tank more than 0.1.
        EngineLoop.RunFrames(60);
        Assert.False(Tank(Players.PLAYER1).TankProperties.TankInput.InputStrategy.InputBlock);
        Assert.True(Vector3.Distance(start, Tank(Players.PLAYER1).transform.position) > 0.1f);
    }

    [Fact]
    public void TheWinnerIsCrownedAndTheControlsShowOnceTheBoardsFade()
    {
        // Set before Boot so that one kill ends the whole match; PLAYER1 wins by killing PLAYER2
        // and scores "1".
        Scenes.MaxScore.Variable = 1;
        Boot();
        StartMatch();
        Kill(Players.PLAYER2);
        EngineLoop.RunFrames(300);
        WinLobbyFunctionality winLobby = Find<WinLobbyFunctionality>();
        var boards = Get<Dictionary<Players, ScoreBoard>>(winLobby, "scoreBoards");
        Assert.True(Get<GameObject>(boards[Players.PLAYER1], "crown").activeSelf);
        Assert.False(Get<GameObject>(boards[Players.PLAYER2], "crown").activeSelf);
        Assert.True(Get<List<ParticleSystem>>(winLobby, "confetti")[0].isPlaying);
        Assert.Equal("1", Get<TMP_Text>(boards[Players.PLAYER1], "scoreText").text);
        // The field name is spelled as the win lobby declares it; the controls stay hidden until
        // the score boards have faded out.
        GameObject controls = Get<GameObject>(winLobby, "controlls");
        Assert.False(controls.activeSelf);

        // After 700 more frames the score text is fully transparent and the controls show.
        EngineLoop.RunFrames(700);
        Assert.Equal(0f, Get<TMP_Text>(boards[Players.PLAYER1], "scoreText").color.a);
        Assert.True(controls.activeSelf);
    }

    [Fact]
    public void TheScorePanelsShowTheOldScoreThenTheNewOne()
    {
        Boot();
        StartMatch();
        var panels = Get<List<ScoreUI>>(Find<ScoreContainer>(), "scorePanels");
        // Panel index 1 belongs to PLAYER2, and its score is hidden until a round ends.
        Assert.Equal("PLAYER2", Get<TMP_Text>(panels[1], "ownerText").text);
        Assert.False(Get<TMP_Text>(panels[1], "scoreText").enabled);

        // PLAYER1's death gives PLAYER2 the round: 70 frames later the panel shows the old score
        // "0", and 45 frames after that the new "1", while PLAYER1's panel stays "0".
        Kill(Players.PLAYER1);
        EngineLoop.RunFrames(70);
        TMP_Text score = Get<TMP_Text>(panels[1], "scoreText");
        Assert.True(score.enabled);
        Assert.Equal("0", score.text);
        EngineLoop.RunFrames(45);
        Assert.Equal("1", score.text);
        Assert.Equal("0", Get<TMP_Text>(panels[0], "scoreText").text);
    }

    [Fact]
    public void PlayersLeavingMidMatchLoseTheirScoreAndTheLastOneReturnsToTheLobby()
    {
        Boot();
        Join(3);
        ReadyUp();
        // ReadyUp readies the first pads and pad 2 is readied by hand, so all three tanks are
        // ready.
        Press(2, RewiredInputStrings.lobbyReadyUp);
        EngineLoop.RunFrames(600);
        Assert.Equal(GameLoopState.PLAYING, GameManager.gameLoopState);
        // With three tanks, one death leaves two alive and the round goes on.
        Kill(Players.PLAYER1);
        EngineLoop.RunFrames(5);
        Assert.Equal(GameLoopState.PLAYING, GameManager.gameLoopState);
        // Gives the third score slot a nonzero value so that clearing it on leave can be seen.
        Scenes.Scores.Variable[2] = 2;

        TankSpawner spawner = Find<TankSpawner>();
        // Each despawn call is expected to take one tank away: from three to two clears the third
        // slot and ends the round, and from two to one sends the last player back to the main
        // lobby with an active tank.
        spawner.DebugDespawnTanks();
        EngineLoop.RunFrames(60);
        Assert.Equal(2, Scenes.TankList.count);
        Assert.Equal(0, Scenes.Scores.Variable[2]);
        Assert.Equal(GameLoopState.ENDING_ROUND, GameManager.gameLoopState);

        EngineLoop.RunFrames(400);
        spawner.DebugDespawnTanks();
        EngineLoop.RunFrames(60);
        Assert.Equal(1, Scenes.TankList.count);
        Assert.Equal(Theme.MAINLOBBY, LevelManager.ActiveTheme);
        Assert.Equal(GameState.LOBBY, GameManager.gameState);
        Assert.True(Tank(Players.PLAYER1).gameObject.activeSelf);
    }

    [Fact]
    public void QuittingToTheLobbyShowsTheMainLobbyLayout()
    {
        Boot();
        StartMatch();
        LobbyBehaviour lobby = Find<LobbyBehaviour>();
        GameObject arena = Get<GameObject>(lobby, "arena");
        GameObject defaultLobby = Get<GameObject>(lobby, "defaultLobby");
        GameObject winLobby = Get<GameObject>(lobby, "winLobbyFunctionality");
        GameObject infoButtons = Get<GameObject>(Find<LobbyInfoButtonBehaviour>(), "buttons");
        // In a level, none of the lobby's arena, default layout, win lobby or info buttons is
        // showing.
        Assert.False(arena.activeSelf || defaultLobby.activeSelf || winLobby.activeSelf || infoButtons.activeInHierarchy);

        OptionsMenu.OnQuitToLobby();
        EngineLoop.RunFrames(60);
        Assert.Equal(Theme.MAINLOBBY, LevelManager.ActiveTheme);
        Assert.Equal("MAINLOBBY", Get<TMP_Text>(Find<GameManager>(), "activeThemeText").text);
        Assert.True(arena.activeSelf && defaultLobby.activeSelf && infoButtons.activeInHierarchy);
        Assert.False(winLobby.activeSelf);
        Assert.All(Scenes.TankList.Variable, tank => Assert.True(tank.Tank.gameObject.activeSelf));

        // Switching the lobby type to the win lobby shows it in place of the default layout, and a
        // client starting up switches it back, with the info buttons shown in both.
        lobby.SetLobbyType(Theme.WINLOBBY);
        Assert.True(winLobby.activeSelf && infoButtons.activeInHierarchy);
        Assert.False(defaultLobby.activeSelf);
        InitBolt.OnBoltStateChanged(InitBolt.BoltState.StartingClient);
        Assert.True(defaultLobby.activeSelf && infoButtons.activeInHierarchy);
        Assert.False(winLobby.activeSelf);
    }

    /// <summary>
    /// With a single joined player the menu stops time and turns off Bolt's time-scale override;
    /// closing it restores both.
    /// </summary>
    [Fact]
    public void OpeningTheMenuPausesSinglePlayerAndClosingItResumes()
    {
        Boot();
        Join(1);
        MenuNavigation.OnToggleMenu(true);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(BoltRuntimeSettings.instance.overrideTimeScale);
        MenuNavigation.OnToggleMenu(false);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(BoltRuntimeSettings.instance.overrideTimeScale);
    }

    [Fact]
    public void AHostMigrationMidRoundLoadsTheNextLevelAndAClientRoleOnlyFollows()
    {
        Boot();
        // HostOnce runs before the match so the game plays the host role through the migration
        // steps below.
        HostOnce();
        StartMatch();
        int resumed = 0;
        GameManager.OnGameResuming += () => resumed++;
        // A migration finishing with the main lobby theme fires the resume event once at once.
        InitBolt.OnHostMigrationDone(Theme.MAINLOBBY);
        Assert.Equal(1, resumed);

        Scenes.Scores.Variable[1] = 2;
        // With a migration flagged as ongoing and the current theme passed, the game loads the
        // next level within 62 frames, keeps the scores as set and holds back the resume until the
        // countdown, 95 frames later, with no glitch left on screen.
        Network_HostMigration.hostMigrationOngoing = true;
        InitBolt.OnHostMigrationDone(LevelManager.ActiveTheme);
        EngineLoop.RunFrames(62);
        Assert.Equal(GameLoopState.LOADING_NEXT, GameManager.gameLoopState);
        Assert.Equal(2, Scenes.Scores.Variable[1]);
        Assert.Equal(1, resumed);
        EngineLoop.RunFrames(95);
        Assert.Equal(2, resumed);
        Assert.Equal(GameLoopState.COUNTING_DOWN, GameManager.gameLoopState);
        Assert.Equal(0f, Get<float>(Find<CameraScreenFXBehaviour>(), "glitchAmount"));
        EngineLoop.RunFrames(300);

        GameManager gameManager = Find<GameManager>();
        // After re-initializing as a client, a death no longer ends the round; only forced states
        // move the loop, and a forced round end hides PLAYER2's tank and stays put for 120 frames.
        gameManager.ReInitialize(GameManager.InitializationLevel.CLIENT);
        Kill(Players.PLAYER1);
        EngineLoop.RunFrames(5);
        Assert.Equal(GameLoopState.PLAYING, GameManager.gameLoopState);
        gameManager.ForceGameLoopState(GameLoopState.ENDING_ROUND);
        Assert.False(Tank(Players.PLAYER2).gameObject.activeSelf);
        EngineLoop.RunFrames(120);
        Assert.Equal(GameLoopState.ENDING_ROUND, GameManager.gameLoopState);
        gameManager.ForceGameLoopState(GameLoopState.COUNTING_DOWN);
        // The expected wait is 0.2 + 0.4 * 2 = 1.0 seconds, compared to three decimals.
        Assert.Equal(0.2f + 0.4f * 2, GameManager.GetTimeBeforeCountdown(), 3);
    }

    [Fact]
    public void PoolsAreFilledAtStartHandOutFreeCopiesGrowAndResetOnALevel()
    {
        // The pool asset is registered under the object pools resource path before Boot, so the
        // pool manager finds it at startup and prefills two copies under the pool parent.
        GameObject shell = EngineLoop.CreatePrefab("Loop Shell");
        ObjectPool asset = new ObjectPool(shell, 2) { DisplayName = "Loop Shells" };
        Resources.Register(AssetPathsUtil.objectPools + "/Loop Shells", asset);
        Boot();
        Assert.True(ObjectPoolManager.GetPool("Loop Shells", out ObjectPool pool));
        Assert.Equal(2, pool.poolParent.childCount);

        GameObject first = pool.GetAvailable();
        // Each copy handed out is activated before the next request, so the next call must return
        // a different one; with both in use, the third request grows the pool to three under the
        // same parent.
        first.SetActive(true);
        GameObject second = pool.GetAvailable();
        Assert.NotSame(first, second);
        second.SetActive(true);
        GameObject third = pool.GetAvailable();
        Assert.Equal(3, pool.poolParent.childCount);
        Assert.Same(pool.poolParent, third.transform.parent);

        // Loading a level puts handed-out copies back by deactivating them.
        StartMatch();
        Assert.False(first.activeSelf || second.activeSelf);
    }

    [Fact]
    public void TheHudShowsLevelNameJoinSlotsStateAndJoinPopUps()
    {
        Boot();
        Join(1);
        List<Image> slots = Get<List<Image>>(Find<AllPlayerJoinUI>(), "playerIndicators");
        // Slot images are matched by sprite name: one joined slot and three open join slots.
        Assert.Equal(new[] { "Joined", "Join In", "Join In", "Join In" }, slots.ConvertAll(slot => slot.sprite.name));
        TMP_Text levelName = Get<TMP_Text>(Find<LevelNameBox>(), "levelText");
        Assert.Equal("", levelName.text);

        Join(2);
        ReadyUp();
        // Once a level is playing, the level box and the debug state texts show the current level,
        // the loop state and the active theme.
        Assert.Equal(LevelManager.CurrentLevel, levelName.text);
        Assert.Equal("Game loop state: PLAYING", Get<TMP_Text>(Find<GameManager>(), "gameStateText").text);
        Assert.Equal(LevelManager.ActiveTheme.ToString(), Get<TMP_Text>(Find<GameManager>(), "activeThemeText").text);

        Network_NewPlayerPopUpManager popUps = Find<Network_NewPlayerPopUpManager>();
        // The connect event shows its pop-up first and the disconnect event waits behind it.
        popUps.OnEvent(new PlayerConnectEvent { Nickname = "Ann" });
        popUps.OnEvent(new PlayerDisconnectEvent { Nickname = "Bob" });
        NewPlayerPopUpUI popUp = Find<NewPlayerPopUpUI>();
        Assert.Equal("Ann", Get<TMP_Text>(popUp, "nicknameText").text);
        Assert.Equal("joined the game", Get<TMP_Text>(popUp, "joinText").text);
        EngineLoop.RunFrames(60);
        // Compared to one decimal: about half faded 60 frames into the first pop-up.
        Assert.Equal(0.5f, popUp.GetComponent<CanvasGroup>().alpha, 1);
        EngineLoop.RunFrames(62);
        // After the first pop-up ends, the queued one shows; 122 frames later no pop-up is left.
        Assert.Equal("Bob", Get<TMP_Text>(Find<NewPlayerPopUpUI>(), "nicknameText").text);
        EngineLoop.RunFrames(122);
        Assert.Null(Find<NewPlayerPopUpUI>());
    }

    [Fact]
    public void ErrorBoxesShowForAPadThatDropsFromATankAndForDeniedInvites()
    {
        Boot();
        Join(1);
        // The NPC tank takes a player slot without a pad.
        Assert.True(TankSpawner.SpawnNPCTank());
        EngineLoop.RunFrame();
        // The first pad plugged in goes to a player with no tank, the second to the first tank's player.
        ReInput.controllers.Plug(ReInput.players.GetPlayer(3), "PS4");
        ReInput.controllers.Plug(ReInput.players.GetPlayer(0), "XboxOne");
        ErrorBoxUI errorBox = Find<ErrorBoxUI>();
        GameObject box = Get<GameObject>(errorBox, "box");

        // Unplugging the pad of a player with no tank raises nothing, while the first tank's pad
        // dropping shows the disconnect box naming PLAYER1, which hides again within 310 frames.
        ReInput.controllers.Unplug(ReInput.players.GetPlayer(3));
        Assert.False(box.activeSelf);
        ReInput.controllers.Unplug(ReInput.players.GetPlayer(0));
        Assert.True(box.activeSelf);
        Assert.Equal("error_controller_disconnected", Get<LocalizedText>(errorBox, "titleText").textKey);
        Assert.StartsWith("PLAYER1", Get<LocalizedText>(errorBox, "messageText").GetComponent<TMP_Text>().text);
        EngineLoop.RunFrames(310);
        Assert.False(box.activeSelf);

        // A denied invite reuses the same box with the friend-join title.
        InitBolt.OnRichPresenceDenied();
        Assert.True(box.activeSelf);
        Assert.Equal("network_error_friendjoin", Get<LocalizedText>(errorBox, "titleText").textKey);

        // A reloaded lobby has no tanks, so a pad that drops there raises no error box.
        ReInput.controllers.Plug(ReInput.players.GetPlayer(0), "XboxOne");
        SceneManager.LoadScene("Lobby Intro");
        EngineLoop.RunFrames(10);
        ReInput.controllers.Unplug(ReInput.players.GetPlayer(0));
        Assert.False(Get<GameObject>(Find<ErrorBoxUI>(), "box").activeSelf);
    }

    [Fact]
    public void WhileThePauseMenuIsOpenReadyUpDoesNothing()
    {
        Boot();
        Join(1);
        int toggles = 0;
        // Counts ready-up toggles through the manager's event.
        Find<ReadyUpManager>().OnReadyUpToggle += (player, ready, network) => toggles++;
        // With the pause menu open the ready press is ignored; after the close press the same
        // ready press toggles once.
        Press(0, RewiredInputStrings.generalOpenMenu);
        Press(0, RewiredInputStrings.lobbyReadyUp);
        Assert.Equal(0, toggles);

        Press(0, RewiredInputStrings.menuClose);
        Press(0, RewiredInputStrings.lobbyReadyUp);
        Assert.Equal(1, toggles);
    }

    [Fact]
    public void AfterTwentyIdleSecondsTheScreensaverPlaysAndAnInputEndsIt()
    {
        Boot();
        Join(1);
        IdleScreensaver idle = Find<IdleScreensaver>();
        // The saved music volume is set to 70 so that its restore can be checked.
        IntVariable music = Get<IntVariable>(idle, "musicVolume");
        music.Variable = 70;
        // The screensaver is still off after 1130 idle frames and on by 1190, muting the music and
        // raising the idle track to 100; any press, here a honk, undoes both.
        EngineLoop.RunFrames(1130);
        Assert.False(idle.idleImage.enabled);
        EngineLoop.RunFrames(60);
        Assert.True(idle.idleImage.enabled);
        Assert.Equal(0, music.Variable);
        Assert.Equal(100, Get<IntVariable>(idle, "idleVolume").Variable);

        Press(0, RewiredInputStrings.tankHonk);
        Assert.False(idle.idleImage.enabled);
        Assert.Equal(70, music.Variable);
        Assert.Equal(0, Get<IntVariable>(idle, "idleVolume").Variable);
    }

    /// <summary>
    /// Holds the key for the given frames, then releases it and runs one more frame so that the
    /// release is seen before the next step.
    /// </summary>
    private static void Key(KeyCode key, int frames = 1)
    {
        Input.SetKey(key, true);
        EngineLoop.RunFrames(frames);
        Input.SetKey(key, false);
        EngineLoop.RunFrame();
    }

    [Fact]
    public void TheDebugLevelSwitchesTheHotkeysLevelPickerWeaponAssignerAndMapReset()
    {
        Boot();
        Join(1);
        Assert.False(Get<TMP_Text>(Find<GameManager>(), "gameStateText").gameObject.activeSelf);
        // L is held as the debug modifier; at the default feature level L+H adds no tank.
        Input.SetKey(KeyCode.L, true);
        Key(KeyCode.H);
        Assert.Equal(1, Scenes.TankList.count);
        Input.SetKey(KeyCode.L, false);

        // With every debug feature on, holding L shows the hotkey panel, L+H adds a second tank,
        // L+U zeroes PLAYER2's health and L+T logs its toggle at the top of the history.
        Debug_FeatureSelect.featureLevel = Debug_FeatureSelect.FeatureLevel.ALL;
        Input.SetKey(KeyCode.L, true);
        EngineLoop.RunFrame();
        Assert.True(Get<GameObject>(Find<Debug_Hotkeys>(), "uiElement").activeSelf);
        Key(KeyCode.H);
        EngineLoop.RunFrames(30);
        Assert.Equal(2, Scenes.TankList.count);
        Key(KeyCode.U);
        Assert.Equal(0, Tank(Players.PLAYER2).TankProperties.Health);
        Key(KeyCode.T);
        Transform history = Get<Transform>(Find<Debug_Hotkeys>(), "hotkeyHistoryPanel");
        Assert.Equal("Toggle all UI False", history.GetChild(0).GetComponent<TMP_Text>().text);
        EngineLoop.RunFrames(90);
        // L+0 starts a match; 600 frames are enough to reach a level.
        Key(KeyCode.Alpha0);
        Input.SetKey(KeyCode.L, false);
        EngineLoop.RunFrames(600);
        Assert.NotEqual(Theme.MAINLOBBY, LevelManager.ActiveTheme);

        MenuNavigation.OnToggleMenu(true);
        Assert.Equal(InputManagerControlMapEnabler.RuleSets.IN_MENU, InputManagerControlMapEnabler.currentRuleSet);
        // F8 in the menu switches the rule set to playing and enables the first rule set on the
        // second player's maps.
        Key(KeyCode.F8);
        Assert.Equal(InputManagerControlMapEnabler.RuleSets.PLAYING, InputManagerControlMapEnabler.currentRuleSet);
        Assert.True(ReInput.players.GetPlayer(1).controllers.maps.mapEnabler.ruleSets[0].enabled);
        MenuNavigation.OnToggleMenu(false);

        // Holding left shift opens the level picker, whose DungeonArena button is found by its
        // label and loads that level.
        Input.SetKey(KeyCode.LeftShift, true);
        EngineLoop.RunFrame();
        Transform levels = Get<Transform>(Find<Debug_LevelLoader>(), "levelPanel");
        Assert.True(levels.gameObject.activeSelf);
        Button dungeon = Array.Find(levels.GetComponentsInChildren<Button>(), button => button.GetComponentInChildren<TMP_Text>().text == "DungeonArena");
        EventSystem.current.Click(dungeon.gameObject);
        Input.SetKey(KeyCode.LeftShift, false);
        EngineLoop.RunFrames(60);
        Assert.Equal(Theme.Dungeon, LevelManager.ActiveTheme);
        Assert.Equal("DungeonArena", LevelManager.CurrentLevel);

        // Holding left control opens the weapon panel; the sub menu lists only joined tanks, here
        // up to Player 2, and setting Explosive as default gives each tank barrel weapon 18.
        Input.SetKey(KeyCode.LeftControl, true);
        EngineLoop.RunFrame();
        Transform weapons = Get<Transform>(Find<Debug_WeaponAssign>(), "weaponPanel");
        Assert.True(weapons.gameObject.activeSelf);
        EventSystem.current.Click(Array.Find(weapons.GetComponentsInChildren<TMP_Text>(), label => label.text == "Explosive").gameObject);
        Debug_WeaponAssignSubMenu subMenu = Find<Debug_WeaponAssignSubMenu>();
        Assert.True(subMenu.transform.Find("Player 2").gameObject.activeSelf);
        Assert.False(subMenu.transform.Find("Player 3").gameObject.activeSelf);
        EventSystem.current.Click(subMenu.transform.Find("Set As Default").gameObject);
        foreach (TankPropertiesContent tank in Scenes.TankList.Variable)
        {
            TankShooting shooting = tank.Tank.GetComponent<TankShooting>();
            Assert.Equal(18, shooting.CurrentBarrelWeapon.ID);
            Assert.Equal("Explosive", Get<WeaponInstallation>(shooting, "initialBarrelWeapon").weaponName);
        }
        Input.SetKey(KeyCode.LeftControl, false);

        // J+L takes player one's controller off auto-assignment.
        Input.SetKey(KeyCode.J, true);
        Key(KeyCode.L);
        Assert.False(InputManager.allowControllerForPlayer1);
        Assert.True(ReInput.players.GetPlayer(0).controllers.excludeFromControllerAutoAssignment);
    }

    [Fact]
    public void TheHotkeyPanelsCameraButtonsSwitchTheCameraMode()
    {
        Boot();
        Join(1);
        Debug_FeatureSelect.featureLevel = Debug_FeatureSelect.FeatureLevel.ALL;
        Input.SetKey(KeyCode.L, true);
        EngineLoop.RunFrame();
        CameraStrategyManager cameras = Find<CameraStrategyManager>();
        // Each tuple pairs a panel button's object name with the strategy type and target style
        // the camera manager must hold one frame after it is clicked.
        foreach ((string button, Type strategy, CameraStrategyManager.TargetStyle style) in new[]
        {
            ("CameraFreeNoTarget", typeof(CameraStrategy_FreeCam), CameraStrategyManager.TargetStyle.FREE_CAM_NO_TARGET),
            ("CameraSingleTargetWithBounds", typeof(CameraStrategy_SingleTarget), CameraStrategyManager.TargetStyle.SINGLE_TARGET_WITH_BOUNDS),
            ("CameraFreeTargeted", typeof(CameraStrategy_FreeCam), CameraStrategyManager.TargetStyle.FREE_CAM_TARGETED),
            ("CameraMultipleTargets", typeof(CameraStrategy_MultipleTargets), CameraStrategyManager.TargetStyle.MULTIPLE)
        })
        {
            EventSystem.current.Click(GameObject.Find(button));
            EngineLoop.RunFrame();
            Assert.IsType(strategy, Get<CameraStrategy>(cameras, "currentStrategy"));
            Assert.Equal(style, Get<CameraStrategyManager.TargetStyle>(cameras, "targetStyle"));
        }
    }

    [Fact]
    public void AKillStreakCountsANewShootersFirstKill()
    {
        // PLAYER2's kills are counted 1, 2, 3 and only the third returns true, reporting the
        // tanktastic streak; PLAYER4's first kill then returns false.
        KillStreak streak = new KillStreak(Players.NONE);
        Assert.False(streak.CheckKillStreak(Players.PLAYER1, Players.PLAYER2, 0));
        Assert.False(streak.CheckKillStreak(Players.PLAYER2, Players.PLAYER3, 0));
        Assert.False(streak.CheckKillStreak(Players.PLAYER2, Players.PLAYER4, 0));
        Assert.True(streak.CheckKillStreak(Players.PLAYER2, Players.PLAYER3, 0));
        Assert.Equal(AchievementsAndStatsStrings.Achievements.tanktastic, streak.GetCurrentKillStreak());
        Assert.False(streak.CheckKillStreak(Players.PLAYER4, Players.PLAYER2, 0));
    }
}
