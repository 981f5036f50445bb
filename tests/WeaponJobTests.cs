using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The weapons as a match runs them: a tank installs a weapon from its installation asset, fires it
// through its Rewired player, and the shot flies, hits and explodes. Physics finds nothing here, so a
// test raises the hit a shot's sweep would have found.
public class WeaponJobTests : GameTest
{
    private readonly TankBehaviour tank;
    private readonly TankBehaviour target;
    private readonly List<Damage> damages = new List<Damage>();

    public WeaponJobTests()
    {
        Boot();
        StartMatch();
        tank = Scenes.TankList.GetTank(Players.PLAYER1).Tank;
        target = Scenes.TankList.GetTank(Players.PLAYER2).Tank;
        target.OnDamageTaken += damages.Add;
    }

    private TankShooting Install(string weapon)
    {
        TankShooting shooting = tank.GetComponent<TankShooting>();
        Assert.True(shooting.SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/" + weapon)));
        EngineLoop.RunFrames(20);
        return shooting;
    }

    // Fire as the player does: hold the trigger for a few frames, then let go.
    private static void Fire(string action = "tank_ShootBarrel", int frames = 3)
    {
        Rewired.ReInput.players.GetPlayer(0).Press(action);
        EngineLoop.RunFrames(frames);
        Rewired.ReInput.players.GetPlayer(0).Release(action);
    }

    private static T Live<T>() where T : Component
    {
        return Object.FindObjectsOfType<T>().Single();
    }

    // What a shot's sweep reports when it meets the target.
    private static void Hit(BaseShot shot, Component target)
    {
        typeof(BaseShot).GetMethod("CheckCollision", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shot,
            new object[] { new RaycastHit { collider = target.GetComponent<Collider>(), point = target.transform.position } });
    }

    [Fact]
    public void TheMainGunFiresAPooledShellThatHitsDamagesTheTargetAndExplodes()
    {
        Weapon cannon = tank.GetComponent<TankShooting>().CurrentBarrelWeapon.Weapon;
        Assert.IsType<WC_Main>(cannon);
        Fire();

        SC_Main shell = Live<SC_Main>();
        Assert.Equal("PLAYER1", shell.tag);
        Assert.Equal(0, shell.shotInfo.weaponID);
        Assert.Equal(20f, Vector3.Dot(shell.GetComponent<Rigidbody>().velocity, cannon.SpawnPoint.forward), 1);

        Hit(shell, target);
        Damage damage = Assert.Single(damages);
        Assert.Equal((Players.PLAYER1, 0, 1f), (damage.Attacker, damage.WeaponID, damage.HitPoints));
        Assert.Equal(4, target.TankProperties.Health);
        Assert.False(shell.gameObject.activeSelf);
        Assert.Equal(target.transform.position, Live<ParticleSystemPlayer>().transform.position);
    }
}
