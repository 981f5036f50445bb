using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Rewired;
using UnityEngine;
using Xunit;

// Each theme's level in a local match of two, loaded from its file as the debug level picker loads
// it: every level entity of the theme's palette spawns from it, and one of them acts on a tank put
// or driven in its way. Physics acts: the contact pass and the queries do the rest.
public class LevelTests : GameTest
{
    protected override bool RealLevels => true;

    private TankBehaviour tank;

    private void Play(Theme theme)
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        Press(1, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        UnityEngine.Object.FindObjectOfType<LevelManager>().DebugLoadLevel(theme, "EditorLevels/" + theme + "/" + theme + "Arena");
        RunUntil(() => GameManager.gameLoopState == GameLoopState.COUNTING_DOWN);
        RunUntil(() => GameManager.gameLoopState == GameLoopState.PLAYING);

        var spawned = new List<string>();
        foreach (LevelEntity entity in UnityEngine.Object.FindObjectsOfType<LevelEntity>())
        {
            spawned.Add(entity.ObjectID);
        }
        foreach (string path in JsonConvert.DeserializeObject<List<string>>(Resources.Load<TextAsset>("StoredAssetPaths/" + theme + "Assets").text))
        {
            Assert.Contains(Path.GetFileNameWithoutExtension(path), spawned);
        }
        tank = Scenes.TankList.GetTank(Players.PLAYER1).Tank;
    }

    private void MoveTo(float x, float z)
    {
        tank.transform.position = new Vector3(x, 0, z);
        EngineLoop.RunFrames(3);
    }

    private static void RunUntil(Func<bool> condition)
    {
        for (int frame = 0; frame < 1200 && !condition(); frame++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(condition());
    }

    private bool Hurt()
    {
        return tank.TankProperties.Health < 5;
    }

    [Fact]
    public void DungeonTheTimedSpikesRiseUnderATankAndHurtIt()
    {
        Play(Theme.Dungeon);
        MoveTo(-8, -4);
        RunUntil(Hurt);
    }

    [Fact]
    public void ElectricTheTowersBeamHurtsATankBetweenThem()
    {
        Play(Theme.Electric);
        MoveTo(-6, -2);
        RunUntil(Hurt);
    }

    [Fact]
    public void FactoryTheConveyorCarriesATankOnItsBelt()
    {
        Play(Theme.Factory);
        MoveTo(-8, -5);
        EngineLoop.RunFrames(30);
        Assert.True(tank.transform.position.z > -4.5f);
    }

    [Fact]
    public void IceTheSlipperyBlockSlidesAheadOfATankDrivenIntoItAndATimeBombBurstsWhereItLies()
    {
        Play(Theme.Ice);
        Transform block = UnityEngine.Object.FindObjectOfType<SlipperyBlock>().transform;
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveVertical, 1f);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveHorizontal, 1f);
        RunUntil(() => block.position.x > -6f);
        Assert.True(block.position.x > tank.transform.position.x);

        // A bomb lands on the floor and lies there through its countdown; the tank put beside it is hurt when it bursts.
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveVertical, 0f);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveHorizontal, 0f);
        FallingTimeBomb bomb = null;
        RunUntil(() => (bomb = Array.Find(UnityEngine.Object.FindObjectsOfType<FallingTimeBomb>(), b => b.transform.position.y < 0.55f)) != null);
        // A tank driven into it is held back on the floor, not lifted onto it.
        MoveTo(bomb.transform.position.x + 2f, bomb.transform.position.z);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveHorizontal, -1f);
        EngineLoop.RunFrames(30);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveHorizontal, 0f);
        EngineLoop.RunFrames(60);
        Assert.Equal(0f, tank.transform.position.y, 3);
        Vector3 landed = bomb.transform.position;
        MoveTo(landed.x + 1.5f, landed.z);
        EngineLoop.RunFrames(30);
        Assert.True(Vector3.Distance(landed, bomb.transform.position) < 0.01f);
        RunUntil(Hurt);
    }

    [Fact]
    public void LaserTheTimedLaserHurtsATankInItsLineAndTheTurretSweepsBetweenItsLimits()
    {
        // Off the middle of the beam's line (z -2), out of the turrets' reach: the beam runs through the tank's body.
        Play(Theme.Laser);
        MoveTo(-8, -2.3f);
        RunUntil(Hurt);

        // The sweeping turret, turned a right angle in the level, swings to 120 degrees and back towards 60.
        Transform sweeper = UnityEngine.Object.FindObjectOfType<LaserTurretVacillating>().transform;
        RunUntil(() => sweeper.eulerAngles.y < 70f);
    }

    [Fact]
    public void NaturalTheDeathBoxMissileHomesOnATankAndHurtsIt()
    {
        Play(Theme.Natural);
        TankBehaviour other = Scenes.TankList.GetTank(Players.PLAYER2).Tank;
        RunUntil(() => Hurt() || other.TankProperties.Health < 5);
    }

    [Fact]
    public void TrafficAVehicleStunsATankOnItsTrackAndTheCrossingSignShowsWhileOneCrosses()
    {
        Play(Theme.Traffic);
        CanvasGroup sign = UnityEngine.Object.FindObjectOfType<UIWarningSign>().GetComponent<CanvasGroup>();
        RunUntil(() => sign.alpha > 0.9f);
        MoveTo(6, 8);
        RunUntil(() => tank.StunMultiplier < 1f);
    }
}
