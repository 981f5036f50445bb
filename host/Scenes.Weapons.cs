/*
 * Builds every weapon prefab together with its settings, pools and installation assets.
 * CreateWeapons first makes the shared shot mask, seed, scorch asset and explosion pool, then the
 * standard barrels, and then calls the special, super-and-buff and level-gun builders, which all
 * depend on those shared assets. Each weapon goes through Weapon<,>, which makes the prefab, its
 * visual, its spawn point and a WeaponSettings whose shot pool wraps a Shot<T> prefab. Barrel,
 * Addon or Buff then wraps the prefab in an installation asset plus a powerup element registered
 * by name. Shot<T> gives every shot the shared mask and explosion pool, so it only works after
 * those exist.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The weapons as the Unity project held them: for each installation its weapon prefab (the Weapon
/// and its TankVisual on the root, a visual root and spawn point below), its WeaponSettings and the
/// pooled shot prefabs, with the pools registered where ObjectPoolManager loads them. Also the
/// area-of-effect and explosion pools and the powerup elements the stations draw from.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// An eight-slot pool of AreaOfEffect triggers, registered as "AreaOfEffect".
    /// </summary>
    public static ObjectPool AoePool;
    /// <summary>
    /// Shot&lt;T&gt; gives this to every shot. The laser, giga volt, chain lightning, ion cannon,
    /// level laser beam and flamethrower also take it as a damage or raycast mask. It is null until
    /// CreateWeapons runs.
    /// </summary>
    public static LayermaskVariable ShotMask;

    /// <summary>
    /// Every Shot&lt;T&gt; call reads this, so CreateWeapons fills it before building any shot.
    /// </summary>
    private static ObjectPool explosions;
    /// <summary>
    /// One seed asset shared by the cluster shell, fragmenting shell, minigun, rapid missiles and
    /// orbital strike.
    /// </summary>
    private static IntVariable seed;
    /// <summary>
    /// Painter reads this, so it has to exist before any scorch painter is made.
    /// </summary>
    private static SplatTextureVariable scorch;

    private static void CreateWeapons()
    {
        // Shots hit tanks (Player), blockers, the ground and interactable colliders.
        ShotMask = Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 8 | 1 << 12 | 1 << 13 | 1 << 14));
        seed = Asset<IntVariable>(null);
        scorch = Asset<SplatTextureVariable>(null);
        // An explosion leaves a scorch mark (its particles) on the ground under it.
        GameObject explosion = Marker("Explosion").gameObject;
        // ScorchMarkType is a non-public enum nested in ScorchMark, so PARTICLE is reached by
        // reflection. It has to stay non-public and keep that member name, or this lookup throws.
        Add<ScorchMark>(Child<ParticleSystem>(explosion, "Scorch Mark").gameObject,
            "scorchMarkType", System.Enum.Parse(typeof(ScorchMark).GetNestedType("ScorchMarkType", System.Reflection.BindingFlags.NonPublic), "PARTICLE"),
            "searchMask", Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 13)));
        // A pool of the default four explosions, registered as "Explosion".
        explosions = Pool("Explosion", explosion);
        GameObject aoe = Prefab("AreaOfEffect");
        aoe.layer = 11;
        // The blast's area pushes nothing out of it: it adds its explosion force (AreaOfEffect.Blow).
        Add<SphereCollider>(aoe).isTrigger = true;
        Add<AreaOfEffect>(aoe);
        AoePool = Pool("AreaOfEffect", aoe, 8);

        // The IDs the code names (stats, achievements): 2 controlled missile, 4 main gun, 10 laser, 11 empty
        // add-on, 24 krokogator, 25 minigun, 27 boomstick (the bio rifle); the others take free IDs.
        Barrel(4, "Main", Weapon<WC_Main, TankVisual>("Main", Shot<SC_Main>(Prefab("Shell"), "speed", 40f), int.MaxValue, 0.3f,
            "powerupType", PowerupType.MAIN));
        // Every tank starts with the main gun: the stations never hand it out.
        Resources.Load<PowerupSpawnerElement>(AssetPathsUtil.powerupElements + "/Main").ignoredBySpawner = true;
        GameObject shell = Prefab("Explosive Shell");
        // With no ammo or fire rate given, it gets the defaults of one shot at 0.5.
        Barrel(18, "Explosive", Weapon<WC_Explosive, TankVisual>("Explosive", Shot<SC_Explosive>(shell, "speed", 15f, "impactRadius", 3f,
            "trail", Child<ParticleSystem>(shell, "Trail"))));
        // Three grenades per pickup. The grenade first gets impactRadius 2, then the speed and
        // warning marker passed here.
        Barrel(3, "Grenades", Weapon<WC_Grenades, TankVisual>("Grenades", Grenade("Grenade", "speed", 10f, "warningTargetPrefab", Marker("Grenade Marker")), 3));
        shell = Prefab("Cluster Shell");
        Child<ParticleSystem>(shell, "Trail");
        // The cluster shell carries its own pool of ten cluster grenades, and NESTED replaces the
        // default fire type.
        Barrel(0, "Cluster", Weapon<WC_Cluster, TankVisual>("Cluster", Shot<SC_Cluster>(shell, "speed", 10f, "rngSeed", seed,
            "grenades", Pool("Cluster Grenade", Grenade("Cluster Grenade"), 10), "targetMarkerPrefab", Marker("Cluster Marker")), 1, 0.5f,
            "weaponFireType", WeaponFireType.NESTED));
        GameObject fragment = Prefab("Fragment");
        // Ten fragments, handed to the fragmenting shell through its "fragments" field.
        ObjectPool fragments = Pool("Fragment", Shot<SC_Fragment>(fragment, "speed", 12f, "maxDuration", 1f, "scaleCurve", curve,
            "visual", Child<Transform>(fragment, "Visual")), 10);
        Barrel(5, "Fragmenting", Weapon<WC_Fragmenting, TankVisual>("Fragmenting", Shot<SC_Fragmenting>(Prefab("Fragmenting Shell"), "speed", 12f,
            "maxDuration", 0.5f, "fragments", fragments, "seed", seed), 1, 0.5f, "weaponFireType", WeaponFireType.NESTED));
        // Weapon<,> registers this shot pool as objectPools/Krokogator. The NPC part loads that
        // pool's prefab to add the egg's network behaviour, so CreateWeapons has to run before
        // CreateKrokogator.
        GameObject krokogator = Weapon<WC_Krokogator, TV_Krokogator>("Krokogator", Shot<KrokogatorEggShot>(Prefab("Krokogator Egg"), "speed", 8f), 2);
        Set(krokogator.GetComponent<TV_Krokogator>(), "launcherArm", Child<Transform>(krokogator, "Launcher Arm"), "rotationCurve", curve,
            "dummyEgg", Child<Transform>(krokogator, "Dummy Egg"), "dummyEggScaleCurve", curve);
        // Addon ID 24 at the default tier 2, mounted on the hull.
        Addon(24, "Krokogator", krokogator);
        // A blob a unit wide that grows by one unit with each blob it takes in.
        GameObject bio = Prefab("Bio Blob");
        Add<SphereCollider>(bio).isTrigger = true;
        GameObject blob = Child<MeshRenderer>(bio, "Visual").gameObject;
        // Shot<T> applies these fields after its own, so this collisionMask replaces ShotMask with
        // a single layer. stickMask is a separate two-layer mask. Three shots per pickup.
        Barrel(27, "Bio Rifle", Weapon<WC_BioRifle, TankVisual>("Bio Rifle", Shot<SC_BioRifle>(bio, "speed", 10f, "maxDuration", 5f,
            "collisionMask", Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 8)),
            "stickMask", Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 12 | 1 << 13)), "bubbleParticles", Child<ParticleSystem>(blob, "Bubbles"), "visual", blob.transform,
            "maxScaleMultiplier", 3f, "explosionsPerStage", new List<ParticleSystem> { Particles("Bio Explosion") }, "landingCurve", curve,
            "scaleIncreaseCurve", curve, "rejectedCurve", curve), 3));
        GameObject laser = Prefab("Laser Shot");
        Child<LineRenderer>(laser, "LaserVisual");
        // Three laser shots, each reaching 4 units.
        Barrel(10, "Laser", Weapon<WC_Laser, TV_Laser>("Laser", Shot<SC_Laser>(laser, "speed", 40f, "maxDistance", 4f,
            "damageMask", ShotMask, "sparkPrefab", Particles("Laser Spark")), 3));
        // These builders rely on ShotMask, seed, scorch and the explosion pool set above.
        CreateSpecialWeapons();
        CreateSuperWeaponsAndBuffs();
        CreateLevelGuns();
    }

    // The hitscan, salvo and strike weapons.
    private static void CreateSpecialWeapons()
    {
        GameObject spark = Prefab("Minigun Spark");
        Add<ParticleSystem>(spark);
        // Painter adds a "Scorch Mark" child to the spark with a SplatTexturePainter.
        Painter(spark);
        // Twenty rounds at a 0.3 fire rate. The trail's LineRenderer gets its own material through
        // Drawn.
        GameObject minigun = Weapon<WC_Minigun, TV_Minigun>("Minigun", Shot<SC_Minigun>(Prefab("Minigun Burst"), "rngSeed", seed,
            "sparkExplosionPrefab", spark.GetComponent<ParticleSystem>(), "shotTrailPrefab", Drawn(Add<LineRenderer>(Prefab("Minigun Trail")))), 20, 0.3f);
        Set(minigun.GetComponent<TV_Minigun>(), "barrelRotatingPart", Child<Transform>(minigun, "Barrels"));
        Barrel(25, "Minigun", minigun);

        GameObject volt = Prefab("Giga Volt Shot");
        Child<LineRenderer>(volt, "Core");
        Child<LineRenderer>(volt, "Squiggle");
        // Two shots. The spark pool keeps the default size of four.
        Barrel(8, "Giga Volt", Weapon<WC_GigaVolt, TankVisual>("Giga Volt", Shot<SC_GigaVolt>(volt, "squiggleIntensityCurve", curve, "fadeCurve", curve,
            "damageMask", ShotMask, "sparkExplosionPool", Pool("Giga Volt Spark", Marker("Giga Volt Spark").gameObject)), 2));

        GameObject chain = Prefab("Chain Lightning Shot");
        Drawn(Add<LineRenderer>(chain));
        Child<LineRenderer>(chain, "Core");
        Child<LineRenderer>(chain, "Squiggle");
        ParticleSystem hit = Child<ParticleSystem>(chain, "Damage Particle");
        Add<ColorChangeListener>(hit.gameObject);
        GameObject charger = Prefab("Chain Charger");
        Drawn(Add<LineRenderer>(charger));
        // Recoil 5, and an uninstall time of 1 second instead of the 0.5 default.
        GameObject chainLightning = Weapon<WC_ChainLightning, TV_ChainLightning>("Chain Lightning", Shot<SC_ChainLightning>(chain, "tanks", TankList,
            "damageParticle", hit, "squiggleIntensityCurve", curve, "fadeCurve", curve, "damageMask", ShotMask), 1, 0.5f, "recoil", 5f,
            "uninstallDuration", 1f);
        Set(chainLightning.GetComponent<TV_ChainLightning>(), "tanks", TankList, "chainShotChargerPrefab", Add<WC_LaserSightLine>(charger));
        Barrel(1, "Chain Lightning", chainLightning);

        GameObject missile = Prefab("Missile");
        Child<Transform>(missile, "Visual");
        Child<ParticleSystem>(missile, "Trail");
        // The missiles leave in a series, 0.1 seconds apart.
        GameObject missiles = Weapon<WC_Missiles, TV_Missiles>("Rapid Missiles", Shot<SC_Missile>(missile, "distance", 8f,
            "targetMarkerPrefab", Marker("Missile Marker")), 1, 0.5f, "rapidShotDelay", 0.1f, "weaponFireType", WeaponFireType.MULTIPLE_SERIES);
        Set(missiles.GetComponent<WC_Missiles>(), "rngSeed", seed);
        for (int i = 0; i < 4; i++)
        {
            // The four tubes sit under the spawn point at x = i * 0.2 - 0.3, giving -0.3, -0.1,
            // 0.1 and 0.3: 0.2 apart and centred on the muzzle.
            Child<Transform>(missiles.GetComponent<Weapon>().SpawnPoint.gameObject, "Tube " + i).localPosition = new Vector3(i * 0.2f - 0.3f, 0f, 0f);
        }
        Addon(12, "Rapid Missiles", missiles);

        GameObject bomb = Prefab("Airstrike Bomb");
        // The bomb is only set up as a shot here; the plane's bombList pool below holds ten of
        // them.
        Shot<SC_AirstrikeBomb>(bomb, "impactRadius", 2f, "warningTargetPrefab", Marker("Bomb Marker"));
        GameObject plane = Prefab("Airstrike Plane");
        Addon(13, "Airstrike", Weapon<WC_Airstrike, TV_Airstrike>("Airstrike", Shot<SC_Airstrike>(plane, "speed", 20f, "bombList", Pool("Airstrike Bomb", bomb, 10),
            "tanks", TankList, "meshRenderer", Child<MeshRenderer>(plane, "Plane Mesh")), 1, 0.5f, "weaponFireType", WeaponFireType.NESTED));

        GameObject beam = Prefab("Orbital Beam");
        Shot<SC_OrbitalBeam>(beam, "impactRadius", 2f, "warmupParticle", Child<ParticleSystem>(beam, "Warmup"), "beamSound", Add<FMODUnity.StudioEventEmitter>(beam));
        GameObject strike = Prefab("Orbital Strike Shell");
        Add<SoundEmitter_Tick>(strike);
        Child<RotationAroundAxis>(strike, "Arrow");
        ParticleSystemPlayer warning = Child<ParticleSystemPlayer>(strike, "Warning");
        Add<ParticleSystem>(warning.gameObject);
        // The orbital strike reuses WC_Grenades. It drops four bombs from a pool of ten orbital
        // beams. Its seed list and seed index are assets made here.
        Addon(14, "Orbital Strike", Weapon<WC_Grenades, TankVisual>("Orbital Strike", Shot<SC_OrbitalStrike>(strike, "speed", 10f, "numberOfBombs", 4,
            "orbitalRandomSeeds", Asset<IntVariableList>(null, "variable", new List<int> { 3, 1, 4, 1, 5, 9, 2, 6, 5, 3 }), "seedIndex", Asset<IntVariable>(null),
            "bombList", Pool("Orbital Beam", beam, 10), "targetMarkerPrefab", Marker("Orbital Marker"), "warningParticle", warning, "tanks", TankList,
            "meshRenderer", Child<MeshRenderer>(strike, "Shell Mesh"), "randomSeed", seed), 1, 0.5f, "weaponFireType", WeaponFireType.NESTED));
    }

    // The super weapons (their shots are Bolt entities, except the hyper beam's) and the buffs.
    private static void CreateSuperWeaponsAndBuffs()
    {
        GameObject hole = Prefab("Shot BHG");
        Add<BoltEntity>(hole);
        Add<SphereCollider>(hole);
        Add<FMODUnity.StudioEventEmitter>(hole);
        // The BHG shot gets the shared Shot<T> setup, then its network behaviour, and is
        // registered with Bolt as a prefab.
        Shot<SC_BHG>(hole, "speed", 6f, "impactRadius", 4f, "visual", Child<Transform>(hole, "Visual"), "animCurve", curve);
        Add<Network_SC_BHG>(hole);
        BoltNetwork.RegisterPrefab(BoltPrefabs.Shot_BHG, hole);
        // The BHG's pool only marks that it shoots: its shot is spawned as a Bolt entity.
        GameObject bhg = Weapon<WC_BHG, TV_BHG>("BHG", null, 1, 0.5f, "shotPool", new ObjectPool(hole, 0), "recoil", 5f,
            "uninstallDuration", 1f);
        Set(bhg.GetComponent<TV_BHG>(), "chargeUpParticle", Child<ParticleSystem>(bhg, "Charge Up"));
        // Barrel ID 15 at tier 3.
        Barrel(15, "BHG", bhg, PowerupSpawnerElement.PowerupTier.TIER3);

        // The beam burns what stays in its volume, 20 units ahead of the barrel and clear of the ground; the
        // weapon carries it with the turret.
        GameObject beam = Prefab("Hyper Beam Shot");
        BoxCollider volume = Child<BoxCollider>(beam, "Damage Collider");
        volume.isTrigger = true;
        volume.center = new Vector3(0f, 0f, 10f);
        // The box runs from z 0 to 20 (centre 10, length 20). It is 2 wide and 1.5 high around the
        // damage child's origin.
        volume.size = new Vector3(2f, 1.5f, 20f);
        GameObject damage = volume.gameObject;
        Shot<SC_HyperBeam>(beam, "damageCollider", damage.transform, "interactableCollider", Add<InteractableCollider>(damage),
            "anticipationParticle", Child<ParticleSystem>(beam, "Anticipation"), "beamParticle", Child<ParticleSystem>(beam, "Beam"),
            "scorchmarkPainter", Painter(beam));
        // The Rigidbody exists only because Shot<T> added it in the call above, so this has to
        // come after that call.
        beam.GetComponent<Rigidbody>().isKinematic = true;
        // One use, recoil 1, an uninstall time of 5 seconds, and no new installation while it is
        // in use.
        GameObject hyperBeam = Weapon<WC_HyperBeam, TankVisual>("Hyper Beam", beam, 1, 0.5f, "recoil", 1f, "uninstallDuration", 5f,
            "allowNewInstallationDuringUse", false);
        Set(hyperBeam.GetComponent<WC_HyperBeam>(), "shieldParticles", Child<ParticleSystem>(hyperBeam, "Shield Particles"),
            "shieldVisual", Child<MeshRenderer>(hyperBeam, "Shield"), "shieldExpandCurve", curve);
        Barrel(16, "Hyper Beam", hyperBeam, PowerupSpawnerElement.PowerupTier.TIER3);

        // The ion beam stands on the ground and burns what stays in its column (a sphere over the ground).
        GameObject ion = Prefab("Shot Ion Cannon");
        SphereCollider column = Child<SphereCollider>(ion, "Damage Collider");
        column.isTrigger = true;
        column.center = new Vector3(0f, 1.2f, 0f);
        // A radius-1 sphere centred 1.2 up spans 0.2 to 2.2 above the shot's origin.
        column.radius = 1f;
        Add<BoltEntity>(ion);
        Add<FMODUnity.StudioEventEmitter>(ion);
        Shot<SC_IonCannonBehaviour>(ion, "speed", 10f, "maxDuration", 4f, "impactRadius", 2f, "tanks", TankList, "colorChanger", Add<ColorChangeListener>(ion),
            "anticipationParticle", Child<ParticleSystem>(ion, "Anticipation"), "activeParticle", Child<ParticleSystem>(ion, "Beam"),
            "damageCollider", Add<InteractableCollider>(column.gameObject), "raycastMask", ShotMask,
            "scorchmarkPainter", Painter(ion));
        Add<IonCannonController>(ion);
        Add<Network_IonCannonBehaviour>(ion, "tanks", TankList);
        BoltNetwork.RegisterPrefab(BoltPrefabs.Shot_IonCannon, ion);
        // A null shot gives the ion cannon's WeaponSettings a null shotPool. Its shot prefab here
        // is only the one registered with Bolt.
        GameObject ionCannon = Weapon<WC_IonCannon, TankVisual>("Ion Cannon", null);
        Set(ionCannon.GetComponent<WC_IonCannon>(), "anticipationParticle", Child<ParticleSystem>(ionCannon, "Aim"), "layerMask", ShotMask);
        Add<FMODUnity.StudioEventEmitter>(ionCannon);
        Add<Network_WC_IonCannon>(ionCannon);
        Addon(17, "Ion Cannon", ionCannon, PowerupSpawnerElement.PowerupTier.TIER3);

        GameObject rocket = Prefab("Shot Controlled Missile");
        Add<BoltEntity>(rocket);
        Add<FMODUnity.StudioEventEmitter>(rocket);
        Add<SphereCollider>(rocket).isTrigger = true;
        Transform rocketVisual = Child<Transform>(rocket, "Visual");
        Shot<SC_ControlledMissileBehaviour>(rocket, "maxDuration", 5f, "impactRadius", 2f, "tanks", TankList, "visual", rocketVisual,
            "renderTransform", Child<MeshRenderer>(rocketVisual.gameObject, "Rocket").transform, "missileMaterial", new Material((Shader)null),
            "trail", Child<ParticleSystem>(rocket, "Trail"), "idleFlame", Child<ParticleSystem>(rocket, "Idle Flame"), "beepCurve", curve.Variable);
        Add<ControlledMissileController>(rocket);
        Add<Tanknarok.Network.Network_ControlledMissileBehaviour>(rocket, "tanks", TankList);
        BoltNetwork.RegisterPrefab(BoltPrefabs.Shot_ControlledMissile, rocket);
        GameObject launcher = Weapon<WC_ControlledMissile, TankVisual>("ControlledMissile", null);
        // Found by the name Weapon<,> gave the visual child. The dummy missile is built under it.
        Transform launcherVisual = launcher.transform.Find("Visual");
        ControlledMissileDummy dummy = Child<ControlledMissileDummy>(launcherVisual.gameObject, "Dummy Missile");
        Set(dummy, "missileMaterial", new Material((Shader)null), "rocket", Child<MeshRenderer>(dummy.gameObject, "Rocket"));
        Child<ParticleSystem>(dummy.gameObject, "Flame");
        Set(launcher.GetComponent<WC_ControlledMissile>(), "dummyMissile", dummy, "visualRoot", launcherVisual, "tanksList", TankList);
        Add<Network_WC_ControlledMissile>(launcher);
        Addon(2, "ControlledMissile", launcher, PowerupSpawnerElement.PowerupTier.TIER3);

        // The shield uses the base Weapon class: one use, no fire delay, and 3 seconds of
        // duration.
        GameObject shield = Weapon<Weapon, TV_Shield>("Shield", null, 1, 0f, "duration", 3f);
        Set(shield.GetComponent<TV_Shield>(), "shield", Add<Shield>(Child<MeshRenderer>(shield, "Shield").gameObject));
        Buff(19, "Shield", shield);
        GameObject sight = Weapon<WC_LaserSightBuff, TV_LaserSight>("Laser Sight", null, 1, 0f, "duration", 3f);
        Set(sight.GetComponent<TV_LaserSight>(), "laserSight", Add<WC_LaserSightLine>(Child<LineRenderer>(sight, "Sight Line").gameObject));
        Buff(20, "Laser Sight", sight);
        GameObject speed = Weapon<WC_SuperSpeed, TV_SuperSpeed>("Super Speed", null, 1, 0f, "duration", 3f);
        // "Visual" is the child Weapon<,> made, and the rocket engine hangs under it.
        GameObject engine = Child<Transform>(speed.transform.Find("Visual").gameObject, "Rocket Engine").gameObject;
        // The idle glow and the booster both appear at the engine's own transform.
        Set(speed.GetComponent<TV_SuperSpeed>(), "rocketEngines", new List<RocketEngine> { Add<RocketEngine>(engine, "idleGlowPrefab", Particles("Idle Glow"),
            "boosterPrefab", Particles("Booster"), "idleGlowLocation", engine.transform, "boosterLocation", engine.transform) });
        // The three buffs take IDs 19, 20 and 21 and are always tier 2.
        Buff(21, "Super Speed", speed);
    }

    // The guns a level holds (level entities, found by their id) and the electric canon prop.
    private static void CreateLevelGuns()
    {
        GameObject beam = Prefab("Laser Beam");
        Drawn(Add<LineRenderer>(beam));
        Add<FMODUnity.StudioEventEmitter>(beam);
        // The beam uses ShotMask both for what stops it and for what it damages.
        Add<LaserBeam>(beam, "collisionMask", ShotMask, "damageMask", ShotMask, "spark", Child<ParticleSystem>(beam, "Spark"),
            "muzzleFlash", Child<Transform>(beam, "Muzzle Flash").gameObject, "scorchmarkPainter", Painter(beam));
        GameObject laser = LevelGun("SpinningLaser");
        // Its beam runs half a unit above the floor, through a tank's body.
        Transform laserSpawn = Child<Transform>(laser, "Spawn Point");
        laserSpawn.localPosition = new Vector3(0, 0.5f, 0);
        Add<SpinningLaser>(laser, "spawnPoints", new[] { laserSpawn }, "laserBeamPrefab", beam.GetComponent<LaserBeam>());

        GameObject flamethrower = LevelGun("SpinningFlamethrower");
        // The spinning flamethrower uses ray-cast flames.
        Add<SpinningFlamethrower>(flamethrower, "spawnPoints", new[] { Child<Transform>(flamethrower, "Spawn Point") }, "flameThrowerPrefab", Flame(true));

        GameObject onOff = LevelGun("FlamethrowerOnOff");
        // Unlike the other level guns here, this one is a Bolt entity with a synchronised timer.
        // Its flames are volume flames.
        Add<BoltEntity>(onOff);
        Add<BoltSyncronizeTimer>(onOff);
        Add<FlamethrowerOnOff>(onOff, "anticipationAnimCurve", curve, "flamePrefab", Flame(false), "spawnPoint", Child<Transform>(onOff, "Spawn Point"),
            "flameBurst", Child<ParticleSystem>(onOff, "Flame Burst"), "visual", Child<Transform>(onOff, "Visual"));

        GameObject gun = LevelGun("ProjectileGun");
        Child<Transform>(gun, "Visual");
        // Like a weapon's muzzle, the shot leaves 0.5 up and 1 ahead.
        Child<Transform>(gun, "Spawnpoint").localPosition = new Vector3(0f, 0.5f, 1f);
        // The gun's shell goes through Shot<T>, so it shares ShotMask and the explosion pool, but
        // no pool is made for it here.
        Add<ProjectileGun>(gun, "projectile", Shot<SC_Main>(Prefab("Gun Shell"), "speed", 10f), "anticipationCurve", curve);

        // The canon gets no LevelEntity and is not registered under LevelEntities; it is reached
        // through ElectricCanonPrefab.
        ElectricCanonPrefab = Prefab("Electric Canon");
        Transform muzzle = Child<Transform>(ElectricCanonPrefab, "Spawn Point");
        muzzle.localPosition = new Vector3(0f, 0.5f, 1f);
        // GetComponent<BaseShot> returns the SC_Main that Shot<T> added. The canon keeps two
        // shots.
        Add<ElectricCanon>(ElectricCanonPrefab, "shotPrefab", Shot<SC_Main>(Prefab("Electric Shot"), "speed", 10f).GetComponent<BaseShot>(),
            "spawnPoint", muzzle, "poolSize", 2);
    }

    public static GameObject ElectricCanonPrefab;

    /// <summary>
    /// Registered as a HAZARD level entity under "LevelEntities/" plus the id, the same path scheme
    /// the level props use.
    /// </summary>
    private static GameObject LevelGun(string id)
    {
        GameObject gun = Prefab(id);
        Add<LevelEntity>(gun, "objectID", id, "type", ObjectType.HAZARD);
        Resources.Register("LevelEntities/" + id, gun);
        return gun;
    }

    // A flamethrower: a beam along its ray, or a volume that burns what stays in it.
    private static Flamethrower Flame(bool rayCast)
    {
        GameObject flame = Prefab(rayCast ? "Flamethrower" : "Flame Volume");
        Drawn(Add<LineRenderer>(flame));
        // The flames' volume: 4 units ahead of the nozzle, a tank high.
        BoxCollider volume = Add<BoxCollider>(flame);
        volume.isTrigger = true;
        volume.center = new Vector3(0f, 0.5f, 2f);
        // The box spans z 0 to 4 and y 0 to 1 from the flame's origin, and is 2 wide.
        volume.size = new Vector3(2f, 1f, 4f);
        // rayCast picks the flame mode. The ray, area and plain flame particle children are
        // created whichever mode is chosen.
        return Add<Flamethrower>(flame, "collisionMask", ShotMask, "rayCast", rayCast, "raycastFlames", Child<ParticleSystem>(flame, "Ray Flames"),
            "aoeFlames", Child<ParticleSystem>(flame, "Area Flames"), "flames", Child<ParticleSystem>(flame, "Flames"));
    }

    // A scorch mark decal, and the debug scene that shows a hundred of them.
    private static void BuildScorchmarkTest()
    {
        GameObject mark = Prefab("Scorch Mark");
        // The projector gets a new material instance of its own.
        Add<Projector>(mark).material = new Material((Shader)null);
        Add<ScorchMark>(mark, "fadeSpeed", 10f);
        GameObject test = Obj("Scorchmark Performance Test");
        Add<ScorcmarkPerformanceTest>(test, "scorchmarkPainterPrefab", mark, "countText", Add<UnityEngine.UI.Text>(Obj("Count", test.transform)));
        // This debug object is switched on directly here.
        test.SetActive(true);
    }

    // What paints a shot's scorch marks onto the ground's splat map.
    private static SplatTexturePainter Painter(GameObject shot)
    {
        // The painter goes on a new "Scorch Mark" child of the shot. Every painter made here
        // shares the one scorch asset.
        return Add<SplatTexturePainter>(Child<Transform>(shot, "Scorch Mark").gameObject, "splatTexture", scorch);
    }

    // A renderer with a material of its own, as a prefab's renderer has.
    private static T Drawn<T>(T renderer) where T : Renderer
    {
        // Each renderer passed here gets a new Material instance rather than a shared one.
        renderer.sharedMaterial = new Material((Shader)null);
        return renderer;
    }

    private static GameObject Prefab(string name)
    {
        return EngineLoop.CreatePrefab(name);
    }

    // A pooled shot: the shot on a rigidbody in the projectile layer, with the shared collision mask
    // and explosion pool.
    private static GameObject Shot<T>(GameObject shot, params object[] fields) where T : BaseShot
    {
        shot.layer = 10;
        // Shots fly straight or add their own gravity (SC_Main, SC_Grenade, ...); those that fall by the body's set it on.
        Add<Rigidbody>(shot).useGravity = false;
        // The shared fields go in first and the caller's fields after, so a caller can override
        // them; the bio rifle's collisionMask replaces ShotMask this way. explosions must already
        // be set when this runs.
        Set(Add<T>(shot, "collisionMask", ShotMask, "explosionPool", explosions), fields);
        return shot;
    }

    private static GameObject Grenade(string name, params object[] fields)
    {
        GameObject grenade = Prefab(name);
        Child<ParticleSystem>(grenade, "Trail");
        // Every grenade gets impactRadius 2 unless the fields passed override it; the cluster
        // grenade passes none.
        Shot<SC_Grenade>(grenade, "impactRadius", 2f);
        Set(grenade.GetComponent<SC_Grenade>(), fields);
        return grenade;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        // A new GameObject always carries a Transform, so that one is fetched; any other component
        // type is added.
        T component = typeof(T) == typeof(Transform) ? child.GetComponent<T>() : Add<T>(child);
        // Only Renderer components get a material here. A ParticleSystem's own renderer is left
        // alone, because the component returned is the ParticleSystem.
        if (component is Renderer renderer)
        {
            Drawn(renderer);
        }
        return component;
    }

    // A marker or effect that plays its particles through a ParticleSystemPlayer, in the owner's colour.
    private static ParticleSystemPlayer Marker(string name)
    {
        GameObject marker = Prefab(name);
        Add<ParticleSystem>(marker);
        Add<ColorChangeListener>(marker);
        return Add<ParticleSystemPlayer>(marker);
    }

    private static ParticleSystem Particles(string name)
    {
        return Add<ParticleSystem>(EngineLoop.CreatePrefab(name));
    }

    private static ObjectPool Pool(string name, GameObject prefab, int size = 4)
    {
        // ObjectPool has no parameterless constructor; Unity's serializer filled the asset instead.
        ObjectPool pool = new ObjectPool(prefab, size);
        pool.DisplayName = name;
        // Registered under the object-pool path plus the name, which is where the Krokogator egg
        // lookup in the NPC part loads it from.
        Resources.Register(AssetPathsUtil.objectPools + "/" + name, pool);
        return pool;
    }

    // A weapon prefab firing shots from a pool of the given shot prefab (none for a null shot).
    private static GameObject Weapon<TWeapon, TVisual>(string name, GameObject shot, int ammo = 1, float fireRate = 0.5f, params object[] settings)
        where TWeapon : Weapon where TVisual : TankVisual
    {
        GameObject weapon = EngineLoop.CreatePrefab(name);
        Transform visual = Child<Transform>(weapon, "Visual");
        // The muzzle is beside the visual, which pops up from nothing at install while the weapon measures the muzzle's height.
        Transform spawnPoint = Child<Transform>(weapon, "SpawnPoint");
        // The spawn point sits 0.5 up and 1 ahead of the weapon root.
        spawnPoint.localPosition = new Vector3(0f, 0.5f, 1f);
        // These are every weapon's defaults: a pool of four shots named after the weapon (none for
        // a null shot), the given ammo and fire rate, a 0.5-second uninstall and
        // SINGLE_SHOT_SINGLE_AOE. The settings pairs applied next override them, for example
        // NESTED for the cluster or a zero-size pool for the BHG.
        WeaponSettings weaponSettings = Asset<WeaponSettings>(null, "shotPool", shot == null ? null : Pool(name, shot), "ammo", ammo,
            "fireRate", fireRate, "uninstallDuration", 0.5f, "weaponFireType", WeaponFireType.SINGLE_SHOT_SINGLE_AOE);
        Set(weaponSettings, settings);
        Add<TWeapon>(weapon, "weaponSettings", weaponSettings, "spawnPoint", spawnPoint);
        // Every visual gets the weapon's Visual child as its root and the same pop-up curve.
        Add<TVisual>(weapon, "visualRoot", visual, "barrelPopUpAnimation", curve);
        return weapon;
    }

    private static BarrelInstallation Barrel(int id, string name, GameObject prefab, PowerupSpawnerElement.PowerupTier tier = PowerupSpawnerElement.PowerupTier.TIER1)
    {
        // Barrels default to tier 1.
        return Installation<BarrelInstallation>(id, name, prefab, WeaponInstallation.InstallationTypeEnum.BARREL, tier);
    }

    private static AddonInstallation Addon(int id, string name, GameObject prefab, PowerupSpawnerElement.PowerupTier tier = PowerupSpawnerElement.PowerupTier.TIER2)
    {
        AddonInstallation addon = Installation<AddonInstallation>(id, name, prefab, WeaponInstallation.InstallationTypeEnum.ADDON, tier);
        // Every addon is installed on the hull.
        Set(addon, "installLocation", WeaponInstallation.InstallationLocationEnum.HULL);
        return addon;
    }

    private static BuffInstallation Buff(int id, string name, GameObject prefab)
    {
        // Buffs are always tier 2.
        return Installation<BuffInstallation>(id, name, prefab, WeaponInstallation.InstallationTypeEnum.BUFF, PowerupSpawnerElement.PowerupTier.TIER2);
    }

    // The installation asset and the powerup element the stations draw it from.
    private static T Installation<T>(int id, string name, GameObject prefab, WeaponInstallation.InstallationTypeEnum type,
        PowerupSpawnerElement.PowerupTier tier = PowerupSpawnerElement.PowerupTier.TIER1) where T : WeaponInstallation
    {
        // The installation asset is stored under the weapon-installation path plus the name, and
        // the name serves as both weaponName and weaponKey.
        T installation = Asset<T>(AssetPathsUtil.weaponInstallations + "/" + name, "weaponID", id, "weaponName", name, "weaponKey", name,
            "weaponPrefab", prefab, "installationType", type);
        // The powerup element is stored under the powerup-element path plus the name and points
        // back to the installation; the main gun's element is loaded from this path.
        Asset<PowerupSpawnerElement>(AssetPathsUtil.powerupElements + "/" + name, "weapon", installation, "tier", tier);
        return installation;
    }
}
