using System.Linq;
using UnityEngine;
using Xunit;

// The guns a level holds, spawned as the level loader spawns a level file's entry: offline (the
// level editor plays with Bolt not running) and in a local game.
public class LevelGunTests : GameTest
{
    private Transform level;

    public LevelGunTests()
    {
        level = new GameObject("Level").transform;
    }

    private T Spawn<T>(params object[] fields) where T : Saveable_Entity
    {
        return HazardTests.Spawn<T>(level, new Vector3(0, 0, 6), fields);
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
        SpinningLaser laser = Spawn<SpinningLaser>("rotationSpeed", 30.0);
        SpinningFlamethrower flamethrower = Spawn<SpinningFlamethrower>("rotationSpeed", 30.0);
        FlamethrowerOnOff onOff = Spawn<FlamethrowerOnOff>("startDelay", 0.5, "interval", 0.5, "onTime", 1.0, "anticipationTime", 0.5);
        EngineLoop.RunFrames(61);
        Assert.True(laser.GetComponentInChildren<LaserBeam>().Active);
        Assert.True(flamethrower.GetComponentInChildren<Flamethrower>().Active);
        Assert.Equal(30f, laser.transform.eulerAngles.y, 0);
        Assert.Equal(30f, flamethrower.transform.eulerAngles.y, 0);
        Flamethrower flame = onOff.GetComponentInChildren<Flamethrower>();
        Assert.False(flame.Active);
        EngineLoop.RunFrames(35);
        Assert.True(flame.Active);
        EngineLoop.RunFrames(60);
        Assert.False(flame.Active);
    }

    [Fact]
    public void InAGameTheTimedFlamethrowerBurnsWhatStaysInItsFlamesAndTheGunsShootTheirPooledShells()
    {
        TankBehaviour tank = Join();
        Damage damage = null;
        tank.OnDamageTaken += hit => damage = hit;
        FlamethrowerOnOff onOff = Spawn<FlamethrowerOnOff>("startDelay", 0.5, "onTime", 1.0, "anticipationTime", 0.5);
        ProjectileGun gun = Spawn<ProjectileGun>("startDelay", 1.0, "shotRate", 1.0, "shotForce", 10.0);
        GameObject canon = Object.Instantiate(Scenes.ElectricCanonPrefab);
        EngineLoop.RunFrames(200);
        Flamethrower flame = onOff.GetComponentInChildren<Flamethrower>();
        Assert.True(flame.Active);
        typeof(Flamethrower).GetMethod("OnTriggerStay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(flame, new object[] { tank.GetComponent<Collider>() });
        Assert.Equal((Players.NONE, Hazard.weaponID), (damage.Attacker, damage.WeaponID));

        SC_Main[] shells = Object.FindObjectsOfType<SC_Main>();
        Assert.Equal(3, shells.Count(shell => shell.transform.IsChildOf(gun.transform)));
        Assert.Equal(3, shells.Count(shell => shell.transform.IsChildOf(canon.transform)));
        Vector3 velocity = shells.First(shell => shell.transform.IsChildOf(gun.transform)).GetComponent<Rigidbody>().velocity;
        Assert.Equal(10f, new Vector3(velocity.x, 0f, velocity.z).magnitude, 1);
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
        Assert.Equal(5, marks.Length);
        Assert.All(marks, mark => Assert.InRange(mark.GetComponent<Projector>().material.GetFloat("_Strength"), 0.3f, 0.4f));
        Input.SetKey(KeyCode.UpArrow, true);
        EngineLoop.RunFrame();
        Assert.Equal("6", Object.FindObjectOfType<UnityEngine.UI.Text>().text);
    }
}
