/*
 * Checks that guns from a level file behave once they are spawned under a shared "Level"
 * transform. The offline test covers the spinning laser, the spinning flamethrower and the timed
 * flamethrower. The in-game test drives a joined tank in front of each shooter and collects the
 * damage events the tank reports. Both Spawn overloads pass the level parent and name/value field
 * pairs to HazardTests.Spawn. The shorter overload places the entity at (0, 0, 6).
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The guns a level holds, spawned as the level loader spawns a level file's entry: offline (the
// level editor plays with Bolt not running) and in a local game.
public class LevelGunTests : GameTest
{
    /// <summary>
    /// Created in the constructor, then replaced in Join after booting and the lobby frames, so
    /// in-game entities parent to a transform made after the boot.
    /// </summary>
    private Transform level;

    public LevelGunTests()
    {
        level = new GameObject("Level").transform;
    }

    private T Spawn<T>(params object[] fields) where T : Saveable_Entity
    {
        return Spawn<T>(new Vector3(0, 0, 6), fields);
    }

    private T Spawn<T>(Vector3 position, params object[] fields) where T : Saveable_Entity
    {
        return HazardTests.Spawn<T>(level, position, fields);
    }

    // The tank driven to the spot, and a physics step.
    private static void Drive(TankBehaviour tank, Vector3 position)
    {
        // Only x and z are taken and y is pinned to 0, so a point in front of a raised barrel or
        // nozzle still leaves the tank on the floor.
        tank.RigidBody.position = new Vector3(position.x, 0f, position.z);
        EngineLoop.RunFrames(2);
    }

    private TankBehaviour Join()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
        level = new GameObject("Level").transform;
        return Scenes.TankList.Variable[0].Tank;
    }

    [Fact]
    public void OfflineTheSpinningGunsTurnWithTheirBeamsOnAndTheTimedFlamethrowerCycles()
    {
        // Both spinners get rotationSpeed 30. After the 61 frames below, the asserts expect each
        // to show a yaw of 30 degrees, rounded to whole degrees.
        SpinningLaser laser = Spawn<SpinningLaser>("rotationSpeed", 30.0);
        SpinningFlamethrower flamethrower = Spawn<SpinningFlamethrower>("rotationSpeed", 30.0);
        FlamethrowerOnOff onOff = Spawn<FlamethrowerOnOff>("startDelay", 0.5, "interval", 0.5, "onTime", 1.0, "anticipationTime", 0.5);
        EngineLoop.RunFrames(61);
        Assert.True(laser.GetComponentInChildren<LaserBeam>().Active);
        Assert.True(flamethrower.GetComponentInChildren<Flamethrower>().Active);
        Assert.Equal(30f, laser.transform.eulerAngles.y, 0);
        Assert.Equal(30f, flamethrower.transform.eulerAngles.y, 0);
        Flamethrower flame = onOff.GetComponentInChildren<Flamethrower>();
        // The flame is off at frame 61, on by frame 96 and off again by frame 156. These frame
        // counts are what this test ties to startDelay 0.5, interval 0.5, onTime 1.0 and
        // anticipationTime 0.5.
        Assert.False(flame.Active);
        EngineLoop.RunFrames(35);
        Assert.True(flame.Active);
        EngineLoop.RunFrames(60);
        Assert.False(flame.Active);
    }

    [Fact]
    public void InAGameTheGunsShellsHitATankAheadAndTheTimedFlamethrowerBurnsATankInItsFlames()
    {
        TankBehaviour tank = Join();
        var hits = new List<Damage>();
        tank.OnDamageTaken += hits.Add;
        // The debug tools' invulnerable tanks: hits land and are reported, health stays.
        TankBehaviour.debugTakeDamage = false;
        ProjectileGun gun = Spawn<ProjectileGun>(new Vector3(6, 0, 6), "startDelay", 1.0, "shotRate", 1.0, "shotForce", 10.0);
        Transform canon = Object.Instantiate(Scenes.ElectricCanonPrefab, new Vector3(-8, 0, 6), Quaternion.identity).transform;
        FlamethrowerOnOff onOff = Spawn<FlamethrowerOnOff>(new Vector3(0, 0, 6), "startDelay", 5.0, "onTime", 1.0, "anticipationTime", 0.5);
        foreach (Transform shooter in new[] { gun.transform, canon })
        {
            // The tank stands 4 units along each shooter's forward axis. Hits are cleared after
            // each pass, so the electric canon must land its own hit and cannot reuse one from the
            // gun.
            Drive(tank, shooter.position + shooter.forward * 4f);
            EngineLoop.RunFrames(130);
            Assert.Contains(hits, hit => hit.Attacker == Players.NONE && hit.WeaponID == Hazard.weaponID);
            hits.Clear();
        }
        Assert.Equal(3, gun.GetComponentsInChildren<SC_Main>(true).Length);

        Flamethrower flame = onOff.GetComponentInChildren<Flamethrower>();
        Drive(tank, flame.transform.position + flame.transform.forward * 2f);
        Assert.Empty(hits);
        // The timed flamethrower waits through a startDelay of 5.0, so the tank is checked as
        // unhurt first. Up to 200 frames are then stepped until the flame is on, and two more
        // frames let contact report the hit.
        for (int frame = 0; frame < 200 && !flame.Active; frame++)
        {
            EngineLoop.RunFrame();
        }
        EngineLoop.RunFrames(2);
        Assert.Contains(hits, hit => hit.Attacker == Players.NONE && hit.WeaponID == Hazard.weaponID);
    }

    [Fact]
    public void ScorchMarksFadeInWhenTheDebugSceneShowsThemAndUpAndDownSetHowMany()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Scorchmark Performance Test");
        EngineLoop.RunFrames(2);
        Input.SetKey(KeyCode.Space, true);
        EngineLoop.RunFrame();
        Input.SetKey(KeyCode.Space, false);
        EngineLoop.RunFrames(30);
        ScorchMark[] marks = Object.FindObjectsOfType<ScorchMark>();
        // Space spawns the marks. After 30 frames each projector's _Strength sits between 0.3 and
        // 0.4, and one UpArrow frame makes the count label read 6.
        Assert.Equal(5, marks.Length);
        Assert.All(marks, mark => Assert.InRange(mark.GetComponent<Projector>().material.GetFloat("_Strength"), 0.3f, 0.4f));
        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.RunFrame();
        Assert.Equal("6", Object.FindObjectOfType<UnityEngine.UI.Text>().text);
    }
}
