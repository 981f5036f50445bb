/*
 * Drives the game's weapons end to end, through the same input and frame loop a player uses. The
 * constructor boots the game, starts a match, takes player one's tank as the shooter and player
 * two's as the target, and records every damage event the target reports in a shared list. Helpers
 * install a weapon from its installation asset, press and release Rewired actions, place a tank
 * and run frames until a condition holds. Each check installs a weapon and places the target
 * before firing, then runs enough frames for physics and contacts to resolve. It then reads the
 * live shot objects, their shotInfo, velocities, line renderers and particles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The weapons as a match runs them: a tank installs a weapon from its installation asset, fires it
// through its Rewired player, and the shot flies, meets what stands in its way through the physics
// queries and contacts, and explodes.
public class WeaponJobTests : GameTest
{
    /// <summary>
    /// The shooter: each weapon is installed on and fired from this tank.
    /// </summary>
    private readonly TankBehaviour tank;
    private readonly TankBehaviour target;
    /// <summary>
    /// Filled through the target's damage event in order of arrival, so damages[0] is the first hit
    /// of a check; checks that fire several weapons clear it between them.
    /// </summary>
    private readonly List<Damage> damages = new List<Damage>();

    public WeaponJobTests()
    {
        // The game is booted and the match started before the tank list is queried, and the two
        // tanks are looked up by player slot.
        Boot();
        StartMatch();
        tank = Scenes.TankList.GetTank(Players.PLAYER1).Tank;
        target = Scenes.TankList.GetTank(Players.PLAYER2).Tank;
        // Subscribing the list's Add appends each damage the target takes; damage to the shooter
        // is not recorded here.
        target.OnDamageTaken += damages.Add;
    }

    /// <summary>
    /// Mounts a weapon by name on the shooter and returns its TankShooting so callers can reach the
    /// barrel or addon slot directly.
    /// </summary>
    private TankShooting Install(string weapon)
    {
        TankShooting shooting = tank.GetComponent<TankShooting>();
        // The path is the installation folder plus the name, so "Bio Rifle" loads
        // weaponInstallations + "/Bio Rifle"; the assert fails the check if SetWeapon reports
        // false.
        Assert.True(shooting.SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/" + weapon)));
        // Forty frames run before returning, so callers find the weapon already parented and
        // active, as the pickup check asserts right after installing.
        EngineLoop.RunFrames(40);
        return shooting;
    }

    // Fire as the player does: hold the trigger for a few frames, let go, and let the tank's
    // command run.
    private static void Fire(string action = "tank_ShootBarrel", int frames = 3)
    {
        // Player 0 is the Rewired player read by the shooter; the action stays pressed for the
        // given frames, 3 by default, 1 for the addon taps and 60 for a held trigger.
        Rewired.ReInput.players.GetPlayer(0).Press(action);
        EngineLoop.RunFrames(frames);
        Rewired.ReInput.players.GetPlayer(0).Release(action);
        EngineLoop.RunFrames(2);
    }

    /// <summary>
    /// Without the include-inactive flag Unity skips inactive objects, and Single throws on zero or
    /// several, so this also asserts exactly one live instance, such as one shell out of its pool.
    /// </summary>
    private static T Live<T>() where T : Component
    {
        return Object.FindObjectsOfType<T>().Single();
    }

    // The target stands still the given distance ahead of the weapon's muzzle (the turret's by default).
    private void Ahead(float distance, Weapon weapon = null)
    {
        // Aligning with the slot's own spawn point matters for addons such as Krokogator, whose
        // muzzle is not on the turret.
        Vector3 forward = weapon == null ? tank.GetComponent<TankShooting>().Turret.forward : weapon.SpawnPoint.forward;
        // Flattened before normalizing, so the distance is measured along the ground: a muzzle
        // tilted up still puts the target exactly the given horizontal distance away.
        forward.y = 0;
        Place(target, tank.transform.position + forward.normalized * distance);
    }

    // A tank driven to the spot, and a physics step.
    private static void Place(TankBehaviour tank, Vector3 position)
    {
        // Height is forced to 0 and only the rigidbody is moved; the two frames give the physics
        // step time to apply the new position and raise any contacts there.
        tank.RigidBody.position = new Vector3(position.x, 0f, position.z);
        EngineLoop.RunFrames(2);
    }

    /// <summary>
    /// Runs at most the given number of frames, stopping as soon as the condition holds; the
    /// condition is checked once more afterwards so a timeout fails the check.
    /// </summary>
    private static void RunUntil(System.Func<bool> condition, int frames = 300)
    {
        for (int frame = 0; frame < frames && !condition(); frame++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(condition());
    }

    [Fact]
    public void TheMainGunFiresAPooledShellThatHitsDamagesTheTargetAndExplodes()
    {
        // The barrel slot starts with the main gun, before any Install.
        Weapon cannon = tank.GetComponent<TankShooting>().CurrentBarrelWeapon.Weapon;
        Assert.IsType<WC_Main>(cannon);
        Ahead(10f);
        // Taken before firing, while the target still stands where Ahead put it.
        Vector3 middle = target.transform.position + Vector3.up * 0.75f;
        Fire();

        SC_Main shell = Live<SC_Main>();
        Assert.Equal("PLAYER1", shell.tag);
        // The main gun's shots carry weapon id 4, the same id its damage reports below.
        Assert.Equal(4, shell.shotInfo.weaponID);
        // Only the component of velocity along the muzzle is compared, to one decimal, so it must
        // be 40 whatever the turret's heading.
        Assert.Equal(40f, Vector3.Dot(shell.GetComponent<Rigidbody>().velocity, cannon.SpawnPoint.forward), 1);

        EngineLoop.RunFrames(20);
        Damage damage = Assert.Single(damages);
        // One hit from the main gun reports one hit point.
        Assert.Equal((Players.PLAYER1, 4, 1f), (damage.Attacker, damage.WeaponID, damage.HitPoints));
        // The target starts at 5 health, as other checks show for the shooter, and 5 − 1 = 4.
        Assert.Equal(4, target.TankProperties.Health);
        // Deactivated rather than destroyed, so the shell is back in its pool.
        Assert.False(shell.gameObject.activeSelf);
        // The shell bursts where it met the target's body, a sphere of radius 0.75 around its middle.
        Assert.Equal(0.75f, Vector3.Distance(middle, Live<ParticleSystemPlayer>().transform.position), 2);
    }

    [Fact]
    public void EachWeaponFiredAtATankAheadReachesItAndDamagesIt()
    {
        // The debug tools' invulnerable tanks: hits land and are reported, health stays.
        TankBehaviour.debugTakeDamage = false;
        // Each entry is the installation name, the Rewired action that fires it, how far ahead the
        // target stands and the weapon id its damage must carry.
        foreach (var (name, action, distance, id) in new[] { ("Grenades", "tank_ShootBarrel", 3f, 3), ("Fragmenting", "tank_ShootBarrel", 6f, 5),
            ("Krokogator", "tank_ShootAddon", 3f, 24), ("Laser", "tank_ShootBarrel", 6f, 10), ("Minigun", "tank_ShootBarrel", 6f, 25),
            ("Giga Volt", "tank_ShootBarrel", 6f, 8), ("Chain Lightning", "tank_ShootBarrel", 6f, 1) })
        {
            TankShooting shooting = Install(name);
            // The target lines up with the muzzle of the slot that will fire, which is the addon
            // slot only for Krokogator.
            Ahead(distance, (action == "tank_ShootAddon" ? shooting.CurrentAddonWeapon : shooting.CurrentBarrelWeapon).Weapon);
            // Cleared after installing and placing, so only this weapon's hits are counted.
            damages.Clear();
            Fire(action);
            EngineLoop.RunFrames(90);
            // Exists rather than Single, so weapons that hit more than once still pass; the name
            // is the failure message.
            Assert.True(damages.Exists(damage => (damage.Attacker, damage.WeaponID) == (Players.PLAYER1, id)), name);
        }
    }

    [Fact]
    public void AnExplosionDamagesTheTankItHitsAndPushesTheBodiesAroundIt()
    {
        Install("Explosive");
        Ahead(6f);
        // Crossing up with the horizontal line from shooter to target gives a level direction at
        // right angles to the shot.
        Vector3 side = Vector3.Cross(Vector3.up, target.transform.position - tank.transform.position).normalized;
        // The block stands 2 units to the side of the target, off the shell's path, so only the
        // blast can move it.
        Rigidbody block = Object.Instantiate(Scenes.SlipperyBlockPrefab, target.transform.position + side * 2f, Quaternion.identity).GetComponent<Rigidbody>();
        Fire();
        EngineLoop.RunFrames(20);
        Assert.Equal((Players.PLAYER1, 18), (damages[0].Attacker, damages[0].WeaponID));
        // Speed above 1 away from the target along that side direction means the blast pushed it
        // outward.
        Assert.True(Vector3.Dot(block.velocity, side) > 1f);
    }

    [Fact]
    public void WithTheMouseTheTurretTurnsToTheCursorAndItsShellHitsWhatItPointsAt()
    {
        Transform turret = tank.GetComponent<TankShooting>().Turret;
        // The target stands 8 units away at 90 degrees around the vertical from where the turret
        // points, so the turret must turn to face it.
        Place(target, tank.transform.position + Quaternion.Euler(0f, 90f, 0f) * turret.forward * 8f);
        EngineLoop.RunFrames(60);
        Point(target.transform.position);
        EngineLoop.RunFrames(10);
        Vector3 toTarget = target.transform.position - turret.position;
        // The turret must point within 3 degrees of the target, with height ignored.
        Assert.True(Vector3.Angle(turret.forward, new Vector3(toTarget.x, 0f, toTarget.z)) < 3f);
        Fire();
        EngineLoop.RunFrames(10);
        Assert.Equal((Players.PLAYER1, 4), (damages[0].Attacker, damages[0].WeaponID));
    }

    [Fact]
    public void ABotFromTheDebugToolsShootsAPlayerWithItsMainGun()
    {
        // Starts as a copy of the target's earlier hits, then records damage on both tanks, so a
        // hit by the bot on either is found.
        var hits = new List<Damage>(damages);
        tank.OnDamageTaken += hits.Add;
        target.OnDamageTaken += hits.Add;
        // Enables every debug feature so the key commands below are acted on.
        Debug_FeatureSelect.featureLevel = Debug_FeatureSelect.FeatureLevel.ALL;
        // Y is pressed for a single frame while L is held, and both keys are released afterwards.
        Input.SetKey(KeyCode.L, true);
        EngineLoop.RunFrame();
        // The bot draws the frames it looks for targets on from a seed of the test's own, not the clock's: with
        // frames of a sixtieth of a second and physics steps of a fiftieth, one draw in six never meets a step.
        Random.InitState(0);
        Input.SetKey(KeyCode.Y, true);
        EngineLoop.RunFrame();
        Input.SetKey(KeyCode.Y, false);
        Input.SetKey(KeyCode.L, false);
        // The bot is the last tank in the spawner's NPC list.
        Players bot = TankSpawner.NPCTanks[^1].Player;
        // Up to 1800 frames for the bot to find a target and land a hit.
        RunUntil(() => hits.Exists(hit => hit.Attacker == bot), 1800);
        Assert.Equal(4, hits.Find(hit => hit.Attacker == bot).WeaponID);
    }

    [Fact]
    public void AShellsBlastLeavesAScorchMarkOnTheGroundAndTheMinigunsTracersPaintTheSplatMap()
    {
        Fire();
        EngineLoop.RunFrames(30);
        // A pool may hold several scorch marks; only the one whose particles are playing was left
        // by this shot.
        ScorchMark mark = Object.FindObjectsOfType<ScorchMark>().Single(scorch => scorch.GetComponent<ParticleSystem>().isPlaying);
        // The mark sits 0.15 above the ground, to two decimals.
        Assert.Equal(0.15f, mark.transform.position.y, 2);

        Install("Minigun");
        Fire();
        EngineLoop.RunFrames(2);
        // The ground's splat map is painted where a tracer landed: the ground's 60 by 60 top maps onto it.
        Material paint = (Material)typeof(DrawToTexture).GetField("drawMaterialStatic", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        var values = Get<Dictionary<int, object>>(paint, "values");
        Vector4 brush = (Vector4)values[Shader.PropertyToID("_BrushPos")];
        Assert.Contains(Object.FindObjectsOfType<SplatTexturePainter>(true), painter =>
            Vector3.Distance(brush, new Vector3(painter.transform.position.x + 30f, painter.transform.position.z + 30f, 0f) / 60f) < 0.001f);
    }

    [Fact]
    public void APickedWeaponMountsOnItsPartFiresFromItsPoolAndGivesWayToTheInitialOneWhenSpent()
    {
        TankShooting shooting = Install("Explosive");
        Weapon explosive = shooting.CurrentBarrelWeapon.Weapon;
        // Barrel weapons are parented under the turret and owned by the installing player.
        Assert.Same(shooting.Turret, explosive.transform.parent);
        Assert.Equal((true, Players.PLAYER1), (explosive.Active, explosive.Owner));
        Install("Krokogator");
        // Addon weapons such as Krokogator mount under the hull.
        Assert.Equal("Hull", shooting.CurrentAddonWeapon.Weapon.transform.parent.name);

        foreach (var (weapon, action, id) in new[] { ("Grenades", "tank_ShootBarrel", 3), ("Fragmenting", "tank_ShootBarrel", 5),
            ("Krokogator", "tank_ShootAddon", 24), ("Bio Rifle", "tank_ShootBarrel", 27), ("Laser", "tank_ShootBarrel", 10),
            ("Explosive", "tank_ShootBarrel", 18) })
        {
            Install(weapon);
            Fire(action);
            // Pooled shots that were never fired have no shotInfo and are skipped; Single asserts
            // exactly one shot of this id is live.
            BaseShot shot = Object.FindObjectsOfType<BaseShot>().Single(s => s.shotInfo != null && s.shotInfo.weaponID == id);
            Assert.Equal(("PLAYER1", Players.PLAYER1), (shot.tag, shot.shotInfo.player));
            // The rigidbody's speed matches the shot's own Speed to one decimal.
            Assert.Equal(shot.Speed, shot.GetComponent<Rigidbody>().velocity.magnitude, 1);
        }

        // After 40 frames the spent pickup has given way to the main gun again, and the first
        // Explosive instance is inactive.
        EngineLoop.RunFrames(40);
        Assert.IsType<WC_Main>(shooting.CurrentBarrelWeapon.Weapon);
        Assert.False(explosive.gameObject.activeSelf);
    }

    [Fact]
    public void TheFragmentingShellBurstsIntoFragmentsAndTheClusterShellIntoGrenadesThatCountAsItsSubShots()
    {
        Install("Fragmenting");
        Fire();
        EngineLoop.RunFrames(30);
        SC_Fragment[] fragments = Object.FindObjectsOfType<SC_Fragment>();
        // The shell bursts into exactly five fragments, each level at height 1 and reporting the
        // fragmenting id 5.
        Assert.Equal(5, fragments.Length);
        Assert.All(fragments, fragment => Assert.Equal((1f, 5), (fragment.transform.position.y, fragment.shotInfo.weaponID)));
        // Five distinct lifetimes: no two fragments share a MaxDuration.
        Assert.Equal(5, fragments.Select(fragment => fragment.MaxDuration).Distinct().Count());
        EngineLoop.RunFrames(90);
        // After 90 more frames every fragment is gone.
        Assert.Empty(Object.FindObjectsOfType<SC_Fragment>());

        // The cluster shell lands on the target and bursts; its grenades fall around, some back by the shooter.
        Install("Cluster");
        Ahead(3f);
        Fire();
        EngineLoop.RunFrames(10);
        SC_Grenade[] grenades = Object.FindObjectsOfType<SC_Grenade>();
        // Five grenades, each reporting id 0 and the nested fire type, and the target's first hit
        // reports that same id 0.
        Assert.Equal(5, grenades.Length);
        Assert.All(grenades, grenade => Assert.Equal((Players.PLAYER1, 0, WeaponFireType.NESTED),
            (grenade.shotInfo.player, grenade.shotInfo.weaponID, grenade.shotInfo.weaponFireType)));
        Assert.Equal((Players.PLAYER1, 0), (damages[0].Attacker, damages[0].WeaponID));
        EngineLoop.RunFrames(80);
        Assert.Empty(Object.FindObjectsOfType<SC_Grenade>());
        // The shooter keeps all 5 health, so no grenade that fell near it cost it a point.
        Assert.Equal(5, tank.TankProperties.Health);
    }

    [Fact]
    public void BioBlobsStickToTheGroundMergeAndExplodeWithTheirStagesDamageOnATankThatDrivesIn()
    {
        Install("Bio Rifle");
        Fire();
        // Read right after firing, while this blob is the only live one.
        SC_BioRifle first = Live<SC_BioRifle>();
        EngineLoop.RunFrames(40);
        // Still active 40 frames on, so it has stuck instead of expiring.
        Assert.True(first.Active);
        Vector3 stuck = first.transform.position;

        // The second blob flies the same way and lands on the first, which takes it in.
        Fire();
        EngineLoop.RunFrames(40);
        // Still a single live blob and the same instance, so the second blob merged into the
        // first.
        Assert.Same(first, Live<SC_BioRifle>());
        // The merge raised it to stage 2 without moving it.
        Assert.Equal((2, stuck), (first.CurrentStage, first.transform.position));

        // Driving the target onto the blob sets it off.
        Place(target, stuck);
        // Stage 2 deals 2 hit points, matching the stage reached above.
        Assert.Equal((Players.PLAYER1, 27, 2f), (damages[0].Attacker, damages[0].WeaponID, damages[0].HitPoints));
        Assert.False(first.gameObject.activeSelf);
    }

    [Fact]
    public void TheMinigunFiresItsFiveTracersAndTheHitscanBeamsFadeBackIntoTheirPools()
    {
        TankShooting shooting = Install("Minigun");
        // The spinning barrel part, child "Barrels", whose rotation shows the gun spun.
        Transform barrels = shooting.CurrentBarrelWeapon.Weapon.transform.Find("Barrels");
        Fire();
        SC_Minigun burst = Live<SC_Minigun>();
        EngineLoop.RunFrames(15);
        Assert.True(burst.gameObject.activeSelf);
        // Every tracer has its far end set away from the origin, so all five were drawn.
        Assert.All(burst.shots, trail => Assert.NotEqual(Vector3.zero, trail.positions[1]));
        EngineLoop.RunFrames(15);
        // 30 frames after firing the burst has gone back to its pool.
        Assert.False(burst.gameObject.activeSelf);
        Assert.NotEqual(Quaternion.identity, barrels.localRotation);

        Install("Giga Volt");
        Fire();
        SC_GigaVolt volt = Live<SC_GigaVolt>();
        LineRenderer core = volt.GetComponentInChildren<LineRenderer>();
        // The core line ends 60 units ahead of the shot along its forward.
        Assert.Equal(volt.transform.position + volt.transform.forward * 60f, core.GetPosition(core.positionCount - 1));
        EngineLoop.RunFrames(65);
        // 65 frames on, the beam has faded back into its pool.
        Assert.False(volt.gameObject.activeSelf);
    }

    [Fact]
    public void ChainLightningChargesInTheShootersColourWhileTheTankIsHeldThenFires()
    {
        TankShooting shooting = Install("Chain Lightning");
        Fire();
        // A single line renderer on the weapon: the charge effect.
        LineRenderer charger = shooting.CurrentBarrelWeapon.Weapon.GetComponentsInChildren<LineRenderer>().Single();
        Assert.True(charger.enabled);
        // The charge takes the shooter's colour from its player material's "_RimColor".
        Assert.Equal(tank.TankProperties.PlayerMaterial.GetColor("_RimColor"), charger.startColor);
        // No shot exists yet while the weapon charges.
        Assert.Empty(Object.FindObjectsOfType<SC_ChainLightning>());
        EngineLoop.RunFrames(30);
        // After 30 frames the shot is out and the charge effect is off.
        SC_ChainLightning lightning = Live<SC_ChainLightning>();
        Assert.False(charger.enabled);
        Assert.Equal(1, lightning.shotInfo.weaponID);
        LineRenderer core = lightning.transform.Find("Core").GetComponent<LineRenderer>();
        // The core line reaches 60 units ahead of the shot.
        Assert.Equal(lightning.transform.position + lightning.transform.forward * 60f, core.GetPosition(core.positionCount - 1));
        EngineLoop.RunFrames(130);
        // 130 frames on, the shot is back in its pool.
        Assert.False(lightning.gameObject.activeSelf);

        // Fired at a tank ahead with no other tank near it, it hits that tank once.
        Ahead(6f, Install("Chain Lightning").CurrentBarrelWeapon.Weapon);
        Fire();
        EngineLoop.RunFrames(90);
        // With only one tank near, chain lightning hits once.
        Assert.Single(damages);
    }

    [Fact]
    public void RapidMissilesLeaveOneByOneAndEachExplodesWhereItWasAimed()
    {
        TankShooting shooting = Install("Rapid Missiles");
        Weapon launcher = shooting.CurrentAddonWeapon.Weapon;
        // A single frame's press fires the launcher.
        Fire("tank_ShootAddon", 1);
        SC_Missile first = Live<SC_Missile>();
        // The target drives to where the first missile is aimed.
        Place(target, first.endPos);
        EngineLoop.RunFrames(40);
        // Inactive missiles are included; the four with shotInfo set are the ones launched.
        Assert.Equal(4, Object.FindObjectsOfType<SC_Missile>(true).Count(missile => missile.shotInfo != null));
        // After its missiles the launcher is no longer active.
        Assert.False(launcher.Active);
        Assert.False(first.gameObject.activeSelf);
        // Missiles report id 12.
        Assert.Equal((Players.PLAYER1, 12), (damages[0].Attacker, damages[0].WeaponID));
    }

    [Fact]
    public void AnAirstrikePlaneFliesInFromBehindAndDropsBombsAlongItsWay()
    {
        Weapon airstrike = Install("Airstrike").CurrentAddonWeapon.Weapon;
        // Installing the weapon leaves exactly one handler on OnShoot.
        Assert.Single(airstrike.OnShoot.GetInvocationList());
        Fire("tank_ShootAddon", 1);
        SC_Airstrike plane = Live<SC_Airstrike>();
        int blasts = 0;
        // Counts each bomb burst the plane's bomb pool reports.
        plane.bombList.OnPoolObjectExplode += (pool, point, origin, owner) => blasts++;
        // The plane starts 10 units above the spawn point, to one decimal.
        Assert.Equal(10f, plane.transform.position.y - airstrike.SpawnPoint.position.y, 1);
        // Scaled below 1, so it is still growing in.
        Assert.True(plane.transform.localScale.x < 1f);

        // The target stands where the first bomb falls.
        RunUntil(() => Object.FindObjectsOfType<SC_AirstrikeBomb>().Length == 1);
        Place(target, Live<SC_AirstrikeBomb>().transform.position);
        EngineLoop.RunFrames(60);
        Assert.Equal((Players.PLAYER1, 13), (damages[0].Attacker, damages[0].WeaponID));

        // Past its run the plane goes back to its pool; the next strike takes it and grows in again.
        RunUntil(() => !plane.gameObject.activeSelf);
        // Each of its ten bombs has burst or is still falling.
        Assert.Equal(10, blasts + Object.FindObjectsOfType<SC_AirstrikeBomb>().Length);
        Install("Airstrike");
        Fire("tank_ShootAddon", 1);
        // The reused plane starts small again.
        Assert.True(Live<SC_Airstrike>().transform.localScale.x < 1f);
    }

    [Fact]
    public void AnOrbitalStrikeSticksToWhatItHitsAndDropsItsSeededBeamsThere()
    {
        Ahead(3f, Install("Orbital Strike").CurrentAddonWeapon.Weapon);
        Fire("tank_ShootAddon", 1);
        SC_OrbitalStrike strike = Live<SC_OrbitalStrike>();
        RunUntil(() => Object.FindObjectsOfType<SC_OrbitalBeam>().Length > 0);
        Vector3 apart = Live<SC_OrbitalBeam>().transform.position - target.transform.position;
        // The beam falls within 1 unit of the target, height ignored.
        Assert.True(new Vector3(apart.x, 0f, apart.z).magnitude < 1f);
        EngineLoop.RunFrames(40);
        Assert.Equal((Players.PLAYER1, 14), (damages[0].Attacker, damages[0].WeaponID));
        EngineLoop.RunFrames(90);
        // After its beams the strike returns to its pool and leaves no beams behind.
        Assert.False(strike.gameObject.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<SC_OrbitalBeam>());

        // A strike taken back while it drops (as at a round's end) drops nothing when reused until it hits.
        Install("Orbital Strike");
        Fire("tank_ShootAddon", 1);
        RunUntil(() => Object.FindObjectsOfType<SC_OrbitalBeam>().Length > 0);
        // Deactivated by hand while beams are dropping.
        strike.gameObject.SetActive(false);
        EngineLoop.RunFrames(60);
        Install("Orbital Strike");
        Fire("tank_ShootAddon", 1);
        // The same pooled instance is reused, and no beams appear right after firing.
        Assert.Same(strike, Live<SC_OrbitalStrike>());
        Assert.Empty(Object.FindObjectsOfType<SC_OrbitalBeam>());
    }

    [Fact]
    public void TheBhgChargesThenItsBoltEntityFliesAndItsBlastDamagesAfterADelay()
    {
        TankShooting shooting = Install("BHG");
        Ahead(6f);
        Fire();
        // Right after firing only the "Charge Up" particles play; the shot appears 30 frames
        // later.
        Assert.True(shooting.CurrentBarrelWeapon.Weapon.transform.Find("Charge Up").GetComponent<ParticleSystem>().isPlaying);
        Assert.Empty(Object.FindObjectsOfType<SC_BHG>());
        EngineLoop.RunFrames(30);
        SC_BHG hole = Live<SC_BHG>();
        // The bolt object carries a BoltEntity that is attached, and reports id 15.
        Assert.True(hole.GetComponent<BoltEntity>().IsAttached);
        Assert.Equal(15, hole.shotInfo.weaponID);

        // It stops where it meets the target and blows up there a while later.
        RunUntil(() => hole.GetComponent<Rigidbody>().velocity == Vector3.zero);
        // Stopping alone deals no damage; it comes later.
        Assert.Empty(damages);
        RunUntil(() => damages.Count > 0);
        Assert.Equal((Players.PLAYER1, 15), (damages[0].Attacker, damages[0].WeaponID));
        EngineLoop.RunFrames(200);
        // Unity's equality treats a destroyed object as null, so this holds once the bolt is
        // destroyed.
        Assert.True(hole == null);
    }

    [Fact]
    public void WithFireHeldTheBhgAndTheChainLightningFireOncePerAmmo()
    {
        foreach (string weapon in new[] { "BHG", "Chain Lightning" })
        {
            int shots = 0;
            // Counts every shot the installed weapon fires.
            Install(weapon).CurrentBarrelWeapon.Weapon.OnShoot += () => shots++;
            // Held a second: past the fire rate of half a second, within the uninstall delay of one.
            Fire(frames: 60);
            // Another 60 frames after release show no late second shot.
            EngineLoop.RunFrames(60);
            Assert.Equal(1, shots);
        }
    }

    [Fact]
    public void TheHyperBeamShieldsItsTankAndBurnsWhatStaysInItThenCoolsDownIntoItsPool()
    {
        Install("Hyper Beam");
        Ahead(4f);
        Fire();
        SC_HyperBeam beam = Live<SC_HyperBeam>();
        bool destroyed = false;
        // Set when the beam reports it is done.
        beam.OnShotDestroyed += shot => destroyed = true;
        Collider damageCollider = beam.transform.Find("Damage Collider").GetComponent<Collider>();
        // The damage collider starts disabled.
        Assert.False(damageCollider.enabled);
        // An attempt to kill the shooter leaves its health at 5 and damages nobody.
        Kill(Players.PLAYER1);
        Assert.Equal(5, tank.TankProperties.Health);
        Assert.Empty(damages);

        EngineLoop.RunFrames(65);
        // After 65 frames the collider is on and the target in the beam is hit with id 16.
        Assert.True(damageCollider.enabled);
        Assert.Equal((Players.PLAYER1, 16), (damages[0].Attacker, damages[0].WeaponID));

        // 260 frames more and the beam is back in its pool, having raised its destroyed event.
        EngineLoop.RunFrames(260);
        Assert.False(beam.gameObject.activeSelf);
        Assert.True(destroyed);
    }

    // The right stick, from a gamepad.
    private static void Steer(Vector3 direction)
    {
        // The axes are set with a JoystickMap so the input counts as a gamepad's.
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
        player.SetAxis("tank_AimHorizontal", direction.x, new Rewired.JoystickMap());
        player.SetAxis("tank_AimVertical", direction.z, new Rewired.JoystickMap());
    }

    // The mouse pointing at the ground there: the cursor over the point's spot on the screen.
    private static void Point(Vector3 position)
    {
        // Projects the world point to screen coordinates and places the cursor there.
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(position));
    }

    [Fact]
    public void TheIonCannonAimsAheadFiresAfterItsAnticipationAndFollowsTheMouseOntoWhatItBurns()
    {
        WC_IonCannon weapon = (WC_IonCannon)Install("Ion Cannon").CurrentAddonWeapon.Weapon;
        // The cannon shot exists as soon as the weapon is installed, before firing.
        SC_IonCannonBehaviour cannon = Live<SC_IonCannonBehaviour>();
        Assert.Equal(17, cannon.shotInfo.weaponID);
        Assert.Same(cannon, weapon.IonCannon);
        EngineLoop.RunFrames(30);
        // The aim point is 10 units ahead of the weapon; only x is compared, to one decimal.
        Vector3 aim = weapon.transform.position + weapon.transform.forward * 10f;
        Assert.Equal(aim.x, cannon.transform.position.x, 1);

        // The target stands aside; once the beam is on, the mouse points at the target.
        Place(target, cannon.transform.position + Vector3.right * 4f);
        Fire("tank_ShootAddon", 1);
        Assert.True(cannon.Active);
        EngineLoop.RunFrames(65);
        // With the target aside, 65 frames of beam deal no damage.
        Assert.Empty(damages);
        Point(target.transform.position);
        // Up to 60 frames for the beam, following the cursor, to reach the target.
        RunUntil(() => damages.Count > 0, 60);
        Assert.Equal((Players.PLAYER1, 17), (damages[0].Attacker, damages[0].WeaponID));

        // Its end releases the owner's colour from OnDestroy, while its sibling components still stand.
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter();
        // Console output is captured over the cannon's end and restored before the asserts, so a
        // failure prints normally.
        System.Console.SetOut(log);
        EngineLoop.RunFrames(300);
        System.Console.SetOut(console);
        // Destroyed, with no exception written to the log.
        Assert.True(cannon == null);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void TheControlledMissileWaitsOnTheTankInItsColourThenFliesWhereSteeredAndBlowsUpOnContact()
    {
        WC_ControlledMissile weapon = (WC_ControlledMissile)Install("ControlledMissile").CurrentAddonWeapon.Weapon;
        ControlledMissileDummy dummy = weapon.GetComponentInChildren<ControlledMissileDummy>();
        Color rim = tank.TankProperties.PlayerMaterial.GetColor("_RimColor");
        // The waiting dummy takes the shooter's rim colour.
        Assert.Equal(rim, dummy.GetComponentInChildren<MeshRenderer>().material.GetColor("_RimColor"));

        // The shot the tank fires is linked to its weapon and launched; the dummy goes back, hidden.
        Fire("tank_ShootAddon", 1);
        SC_ControlledMissileBehaviour missile = Live<SC_ControlledMissileBehaviour>();
        // The fired missile reports id 2, shows its visual and is the one the weapon links to.
        Assert.Equal((2, true), (missile.shotInfo.weaponID, missile.transform.Find("Visual").gameObject.activeSelf));
        Assert.Same(missile, weapon.Missile);
        // The dummy is parented back under the weapon's "Visual" and hidden.
        Assert.Equal((weapon.transform.Find("Visual"), false), (dummy.transform.parent, dummy.gameObject.activeSelf));

        Steer(Vector3.right);
        Vector3 launched = missile.transform.position;
        EngineLoop.RunFrames(30);
        // Steering right moved it more than 1 unit along x, and it has dropped.
        Assert.True(missile.transform.position.x > launched.x + 1f);
        Assert.True(missile.transform.position.y < launched.y);

        // Back on keyboard and mouse, the mouse steers it into the target standing off its way.
        Steer(Vector3.zero);
        Fire("tank_Honk", 1);
        // The target stands 3 units off in both x and z from the missile, so the missile must turn
        // to reach it.
        Place(target, missile.transform.position + new Vector3(3f, 0f, 3f));
        EngineLoop.RunFrames(10);
        Point(target.transform.position);
        // Up to 120 frames for the missile to hit and be destroyed.
        RunUntil(() => missile == null, 120);
        Assert.Equal((Players.PLAYER1, 2), (damages[0].Attacker, damages[0].WeaponID));
    }

    [Fact]
    public void BuffsShowWhileTheyLastSpeedTheTankUpAndWearOff()
    {
        // The base movement speed, before any buff.
        float speed = tank.TankProperties.TargetMovementSpeed;
        Install("Shield");
        Install("Laser Sight");
        TankShooting shooting = Install("Super Speed");
        Weapon shield = Object.FindObjectOfType<TV_Shield>().GetComponent<Weapon>();
        Assert.True(shield.GetComponentInChildren<MeshRenderer>().enabled);
        LineRenderer sight = Object.FindObjectOfType<WC_LaserSightBuff>().GetComponentInChildren<LineRenderer>();
        Assert.True(sight.enabled);
        // The sight's far end lies 20 units ahead of the turret.
        Assert.Equal(shooting.Turret.position + shooting.Turret.forward * 20f, sight.GetPosition(1));
        // Super speed multiplies the target speed by 1.5: a speed of 10 becomes 15.
        Assert.Equal(speed * 1.5f, tank.TankProperties.TargetMovementSpeed);
        Assert.Contains(Object.FindObjectOfType<TV_SuperSpeed>().GetComponentsInChildren<ParticleSystem>(), booster => booster.isPlaying);

        // After 150 frames each buff has worn off: speed restored, sight off, shield inactive.
        EngineLoop.RunFrames(150);
        Assert.Equal(speed, tank.TankProperties.TargetMovementSpeed);
        Assert.False(sight.enabled);
        Assert.False(shield.gameObject.activeSelf);
    }

    [Fact]
    public void ATankPicksUpTheStationsPowerupAndTheStationRechargesAndRespawnsAnother()
    {
        PowerupSpawn station = Live<PowerupSpawn>();
        Powerup box = station.MyPowerup;
        var states = new List<PowerupSpawn.PowerupState>();
        var charges = new List<float>();
        station.OnPowerupStateChanged += states.Add;
        station.OnRecharge += charges.Add;
        Assert.True(station.HasPowerupActive);
        // Get reads the station's private weights list, which holds 20 entries.
        Assert.Equal(20, Get<List<int>>(station, "weights").Count);
        WeaponInstallation picked = station.PowerupType.weapon;

        // The tank drives onto the box and on.
        Vector3 start = tank.transform.position;
        // Placing the shooter on the box picks it up, so the barrel weapon takes the picked id.
        Place(tank, box.transform.position);
        Assert.Equal(picked.weaponID, tank.GetComponent<TankShooting>().CurrentBarrelWeapon.ID);
        Assert.False(box.gameObject.activeSelf);
        // Pickup moves the station to RESPAWNING, then STARTING_RESPAWN.
        Assert.Equal(new[] { PowerupSpawn.PowerupState.RESPAWNING, PowerupSpawn.PowerupState.STARTING_RESPAWN }, states);
        // Driven back so it is away from the box when it respawns.
        Place(tank, start);

        EngineLoop.RunFrames(361);
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal(PowerupSpawn.PowerupState.SPAWNED_AND_IDLE, states[2]);
        // The last recharge value reported is full.
        Assert.Equal(1f, charges[^1]);
        // Index 179 is the 180th reported charge, checked at one half to two decimals.
        Assert.Equal(0.5f, charges[179], 2);
    }

    [Fact]
    public void ATankBusyWithASuperWeaponIsRefusedThePowerupWhichJumpsThenAnIgnoredPowerupDespawns()
    {
        Install("Hyper Beam");
        Fire();
        PowerupSpawn station = Live<PowerupSpawn>();
        Transform visual = station.MyPowerup.transform.Find("Visual");
        Place(tank, station.MyPowerup.transform.position);
        // The shooter still holds the Hyper Beam, id 16, so the pickup was refused and the powerup
        // stays.
        Assert.Equal(16, tank.GetComponent<TankShooting>().CurrentBarrelWeapon.ID);
        Assert.True(station.HasPowerupActive);
        EngineLoop.RunFrames(15);
        // The visual has jumped above 1 unit.
        Assert.True(visual.localPosition.y > 1f);

        // Set writes private fields to make the powerup despawn after one second.
        Set(station.MyPowerup, "despawnAfterTime", true);
        Set(station.MyPowerup, "timeToDespawn", 1f);
        EngineLoop.RunFrames(70);
        // The station itself is destroyed once its powerup despawns.
        Assert.True(station == null);
    }

    [Fact]
    public void AStationDrawsMostlyFromTheFirstTierAndNowAndThenFromTheOthers()
    {
        // A station with all tiers and no recharge time, loaded as a level loads it.
        LevelEntity entity = Object.Instantiate(Resources.Load<GameObject>("LevelEntities/PowerupSpawn")).GetComponent<LevelEntity>();
        // The object ID 9 is the same ID each pickup event below names.
        entity.Load(new ObjectInfo { ID = 9, ObjectID = "PowerupSpawn", Scale = Vector3.one,
            fieldValues = new List<object> { "", true, true, true, true, false, 0.0 } }, "PowerupSpawn");
        PowerupSpawn station = entity.GetComponent<PowerupSpawn>();
        var tiers = new List<PowerupSpawnerElement.PowerupTier>();
        // The draws follow a seed of the test's own, not the one the level's clock-seeded theme draw left.
        Random.InitState(0);
        for (int i = 0; i < 88; i++)
        {
            // The pickup event is sent to everyone, reliable and ordered, and two frames let the
            // station respawn and draw again.
            PowerupPickupEvent pickup = PowerupPickupEvent.Create(Bolt.GlobalTargets.Everyone, Bolt.ReliabilityModes.ReliableOrdered);
            pickup.ID = 9;
            pickup.Send();
            EngineLoop.RunFrames(2);
            tiers.Add(station.PowerupType.tier);
        }
        // Of 88 draws, 70 to 87 must be first tier: a majority, with at least one draw from
        // another tier.
        Assert.InRange(tiers.Count(tier => tier == PowerupSpawnerElement.PowerupTier.TIER1), 70, 87);
        Assert.Contains(PowerupSpawnerElement.PowerupTier.TIER2, tiers);
        Assert.Contains(PowerupSpawnerElement.PowerupTier.TIER3, tiers);
    }

    [Fact]
    public void ARoundWonWithoutPowerupsOrWithoutTheCannonUnlocksItsAchievementAndTheListsStartAgain()
    {
        var unlocked = new List<AchievementsAndStatsStrings.Achievements>();
        Tanknarok.Achievements.Achievement_Game.OnAchievementUnlocked += unlocked.Add;
        Ahead(10f);
        Fire();
        // The target is given an Explosive pickup.
        target.GetComponent<TankShooting>().SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/Explosive"), true, false);
        EngineLoop.RunFrames(120);
        // Ending the round with player two killed.
        Kill(Players.PLAYER2);
        EngineLoop.RunFrames(300);
        Assert.Contains(AchievementsAndStatsStrings.Achievements.whoneedsthoseanyway, unlocked);
        Assert.DoesNotContain(AchievementsAndStatsStrings.Achievements.myrighttriggeraintworkin, unlocked);

        unlocked.Clear();
        // 600 frames pass before the next round's tank is killed.
        EngineLoop.RunFrames(600);
        Kill(Players.PLAYER1);
        EngineLoop.RunFrames(300);
        Assert.Contains(AchievementsAndStatsStrings.Achievements.whoneedsthoseanyway, unlocked);
        Assert.Contains(AchievementsAndStatsStrings.Achievements.myrighttriggeraintworkin, unlocked);
    }

    [Fact]
    public void KillingEveryOtherTankWithTheMainGunAndNoPickupUnlocksWeaponSpecialist()
    {
        var unlocked = new List<AchievementsAndStatsStrings.Achievements>();
        Tanknarok.Achievements.Achievement_Weapon.OnAchievementUnlocked += unlocked.Add;
        Ahead(10f);
        // Each main gun hit costs 1, so five shots 30 frames apart take the target's 5 health
        // away.
        for (int i = 0; i < 5; i++)
        {
            Fire();
            EngineLoop.RunFrames(30);
        }
        Assert.Contains(AchievementsAndStatsStrings.Achievements.weaponspecialist, unlocked);
    }

    [Fact]
    public void ADeathBoxMissileFallsThenHomesOnItsMarkedTargetFasterAndFasterAndItsMarkerGoesWithIt()
    {
        Transform level = new GameObject("Level").transform;
        // Spawns a death box 6 units along x with named timings.
        HazardTests.Spawn<DeathBox>(level, new Vector3(6, 0, 0), "startDelay", 0.0, "anticipationTime", 1.0, "shakingTime", 1.0, "downTime", 5.0);
        EngineLoop.RunFrames(250);
        RandomTargetMissile missile = Live<RandomTargetMissile>();
        // Get reads the missile's private target transform.
        Transform aim = Get<Transform>(missile, "target");
        ParticleSystemPlayer marker = Object.FindObjectsOfType<ParticleSystemPlayer>().Single(player => player.name == "Death Box Marker(Clone)");
        Assert.Equal(aim.position, marker.transform.position);

        EngineLoop.RunFrames(60);
        Assert.True(missile.transform.Find("Boosters").gameObject.activeSelf);
        float speed = missile.GetComponent<Rigidbody>().velocity.magnitude;
        float angle = Vector3.Angle(missile.transform.forward, aim.position - missile.transform.position);
        EngineLoop.RunFrames(10);
        Assert.True(missile.GetComponent<Rigidbody>().velocity.magnitude > speed);
        Assert.True(Vector3.Angle(missile.transform.forward, aim.position - missile.transform.position) < angle);

        // It lands on its target (where the target stood when it burst: the blast pushes it).
        Vector3 burst = Vector3.zero;
        Vector3 aimed = Vector3.zero;
        missile.OnShotDestroyed += shot => (burst, aimed) = (shot.transform.position, aim.position);
        RunUntil(() => !missile.gameObject.activeSelf);
        // The missile bursts within 1.1 units of a point half a unit above where its target stood.
        Assert.True(Vector3.Distance(aimed + Vector3.up * 0.5f, burst) < 1.1f);
        GameObject markerObject = marker.gameObject;
        // Destroying the level removes the marker within three frames.
        Object.Destroy(level.gameObject);
        EngineLoop.RunFrames(3);
        Assert.True(markerObject == null);
    }

    [Fact]
    public void AShellThatHitsASeekerDroneStunsItForTwoSecondsThenItChasesAgain()
    {
        Vector3 forward = tank.GetComponent<TankShooting>().Turret.forward;
        // The drone starts 4 units ahead of the turret along the ground.
        Vector3 start = tank.transform.position + new Vector3(forward.x, 0f, forward.z).normalized * 4f;
        GameObject drone = Object.Instantiate(Scenes.SeekerDronePrefab, start, Quaternion.identity);
        ParticleSystem stun = drone.GetComponentsInChildren<ParticleSystem>().Single(particles => particles.name == "Stunned");
        // 150 frames pass before the shot.
        EngineLoop.RunFrames(150);
        Fire();
        RunUntil(() => stun.isPlaying, 10);
        EngineLoop.RunFrames(60);
        // Still exactly at its start while stunned.
        Assert.Equal(start, drone.transform.position);
        EngineLoop.RunFrames(60);
        // 120 frames on, the stun is over and the drone closes within 3 units of the tank.
        Assert.False(stun.isPlaying);
        EngineLoop.RunFrames(30);
        Assert.True(Vector3.Distance(drone.transform.position, tank.transform.position) < 3f);
    }
}
