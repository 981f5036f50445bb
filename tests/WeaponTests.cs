using UnityEngine;
using Xunit;

public class WeaponTests : EngineTest
{
    private static T Asset<T>(params object[] fields) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            Set(asset, (string)fields[i], fields[i + 1]);
        }
        return asset;
    }

    // A cannon prefab as the weapon assets hold it: WC_Main and TankVisual on the root, a shell pool.
    private static BarrelInstallation Cannon(AnimationCurveVariable curve)
    {
        GameObject shell = EngineLoop.CreatePrefab("Shell");
        shell.AddComponent<Rigidbody>();
        Set(shell.AddComponent<SC_Main>(), "speed", 10f);
        Set(shell.GetComponent<SC_Main>(), "collisionMask", Asset<LayermaskVariable>());
        var pool = new ObjectPool(shell, 2);
        var filling = pool.Initialize(new GameObject("Pools").transform);
        while (filling.MoveNext())
        {
        }

        GameObject cannon = EngineLoop.CreatePrefab("Cannon");
        Transform visual = new GameObject("Visual").transform;
        visual.SetParent(cannon.transform);
        Transform spawnPoint = new GameObject("SpawnPoint").transform;
        spawnPoint.SetParent(visual);
        spawnPoint.localPosition = new Vector3(0f, 0.5f, 1f);
        WeaponSettings settings = Asset<WeaponSettings>("shotPool", pool, "ammo", 1, "uninstallDuration", 0.5f);
        Set(cannon.AddComponent<WC_Main>(), "weaponSettings", settings);
        Set(cannon.GetComponent<WC_Main>(), "spawnPoint", spawnPoint);
        Set(cannon.AddComponent<TankVisual>(), "visualRoot", visual);
        Set(cannon.GetComponent<TankVisual>(), "barrelPopUpAnimation", curve);
        return Asset<BarrelInstallation>("weaponID", 7, "weaponName", "Cannon", "weaponPrefab", cannon);
    }

    [Fact]
    public void TankInstallsPickedCannonFiresAPooledShellAndFallsBackWhenSpent()
    {
        var curve = Asset<AnimationCurveVariable>("variable", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        BarrelInstallation cannon = Cannon(curve);

        var tank = new GameObject("Tank");
        tank.SetActive(false);
        Transform turret = new GameObject("Turret").transform;
        turret.SetParent(tank.transform);
        TankBehaviour behaviour = tank.AddComponent<TankBehaviour>();
        Set(behaviour, "player", Players.PLAYER1);
        Set(behaviour, "visualTop", turret);
        Set(behaviour, "visualBot", turret);
        Set(behaviour, "tankProperties", new TankPropertiesContent { Player = Players.PLAYER1, Tank = behaviour, MaxMovementSpeed = 1f });
        TankShooting shooting = tank.AddComponent<TankShooting>();
        foreach (var (field, value) in new (string, object)[] { ("initialBarrelWeapon", Asset<BarrelInstallation>("weaponID", 0, "weaponName", "None")),
            ("initialAddonWeapon", Asset<AddonInstallation>("weaponID", 1, "weaponName", "Empty")), ("turretInstallationParent", turret),
            ("defaultTurretRecoilStyle", curve), ("turret", turret), ("turretRecoilDuration", 0.2f) })
        {
            Set(shooting, field, value);
        }
        tank.SetActive(true);
        shooting.Initialize();

        Assert.True(shooting.SetWeapon(cannon));
        Weapon weapon = shooting.CurrentBarrelWeapon.Weapon;
        Assert.IsType<WC_Main>(weapon);
        Assert.Same(turret, weapon.transform.parent);
        Assert.True(weapon.Active);
        Assert.Equal(Players.PLAYER1, weapon.Owner);

        EngineLoop.RunFrames(20);
        Assert.True(shooting.FireBarrelWeapon());

        SC_Main shell = Object.FindObjectOfType<SC_Main>();
        Assert.Equal(weapon.FixedSpawnPoint, shell.transform.position);
        Assert.Equal(10f, Vector3.Dot(shell.GetComponent<Rigidbody>().velocity, turret.forward), 3);
        Assert.Equal("PLAYER1", shell.tag);
        Assert.Equal(7, shell.shotInfo.weaponID);
        Assert.True(shooting.CurrentBarrelWeapon.IsEmpty());

        EngineLoop.RunFrames(45);
        Assert.Equal(0, shooting.CurrentBarrelWeapon.ID);
        Assert.False(weapon.Active);
        Assert.False(weapon.gameObject.activeSelf);
    }

    [Fact]
    public void ShotInfoCollectsItsSubShotsImpactsOnceEveryPartIsDestroyed()
    {
        BaseShot shell = new GameObject("Shell").AddComponent<BaseShot>();
        BaseShot grenade = new GameObject("Grenade").AddComponent<BaseShot>();
        int subscriptions = ShotInfo.totalShotInfoSubscriptions;
        var info = new ShotInfo(shell, Players.PLAYER1, WeaponFireType.NESTED, 7, true);
        var sub = new ShotInfo(grenade, Players.PLAYER1, info.weaponFireType, info.weaponID, false);
        info.AddSubshot(sub);
        Assert.Same(sub, grenade.shotInfo);

        grenade.impactData.Add(new ImpactData.SingleData(Players.PLAYER1, "PLAYER2", true, 3));
        shell.DestroyShot(Vector3.zero);
        Assert.Empty(info.impactData);
        Assert.Equal(subscriptions + 1, ShotInfo.totalShotInfoSubscriptions);

        grenade.DestroyShot(Vector3.zero);
        Assert.Equal(3, Assert.Single(info.impactData).hitPoints);
        Assert.Equal(subscriptions, ShotInfo.totalShotInfoSubscriptions);
    }
}
