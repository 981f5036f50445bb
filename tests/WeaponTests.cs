/*
 * Tests that a nested shot's info collects its sub-shot's impact data only once both the shell and
 * the grenade are destroyed, and that the static subscription count returns to where it started.
 */
using UnityEngine;
using Xunit;

public class WeaponTests : EngineTest
{
    [Fact]
    public void ShotInfoCollectsItsSubShotsImpactsOnceEveryPartIsDestroyed()
    {
        BaseShot shell = new GameObject("Shell").AddComponent<BaseShot>();
        BaseShot grenade = new GameObject("Grenade").AddComponent<BaseShot>();
        // The count is static, so it is read first and later checks compare against it rather than
        // an absolute number.
        int subscriptions = ShotInfo.totalShotInfoSubscriptions;
        var info = new ShotInfo(shell, Players.PLAYER1, WeaponFireType.NESTED, 7, true);
        var sub = new ShotInfo(grenade, Players.PLAYER1, info.weaponFireType, info.weaponID, false);
        info.AddSubshot(sub);
        Assert.Same(sub, grenade.shotInfo);

        grenade.impactData.Add(new ImpactData.SingleData(Players.PLAYER1, "PLAYER2", true, 3));
        shell.DestroyShot(Vector3.zero);
        // With the grenade still alive, no impacts are collected yet and one subscription stays
        // open.
        Assert.Empty(info.impactData);
        Assert.Equal(subscriptions + 1, ShotInfo.totalShotInfoSubscriptions);

        grenade.DestroyShot(Vector3.zero);
        Assert.Equal(3, Assert.Single(info.impactData).hitPoints);
        Assert.Equal(subscriptions, ShotInfo.totalShotInfoSubscriptions);
    }
}
