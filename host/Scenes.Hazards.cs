using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level hazards as the Unity project held them: one prefab per hazard (its LevelEntity, the
/// hazard, its network counterpart and the parts the hazard points at), registered under
/// LevelEntities/ where the themes' StoredAssetPaths name them, and the assets the hazards load by
/// path from level data.
/// </summary>
public static partial class Scenes
{
    private static LayermaskVariable hazardMask;

    private static void CreateHazards()
    {
        // Hazards see the ground, blockers, tanks and loose objects (Default).
        hazardMask = Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 0 | 1 << 8 | 1 << 12 | 1 << 13));
        AnimationCurveVariable fall = Asset<AnimationCurveVariable>("ScriptableObjects/Curves/Fall", "variable",
            new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0)));
        LaserBeam laser = LaserBeamPrefab();

        GameObject conveyor = Hazard("ConveyorManager");
        GameObject belt = EngineLoop.CreatePrefab("conveyor segment");
        Add<BoxCollider>(belt).isTrigger = true;
        // The belt's material, whose texture the scroller moves.
        Add<MeshRenderer>(belt).sharedMaterial = new Material((Shader)null);
        Add<MaterialScroller>(belt).enabled = false;
        Add<FMODUnity.StudioEventEmitter>(conveyor, "Event", "event:/Hazards/Conveyor");
        Add<ConveyorManager>(conveyor, "smallObjectPrefab", Add<ConveyorSegment>(belt, "layerMask", hazardMask), "largeObjectPrefab", belt.GetComponent<ConveyorSegment>());
        Add<Network_ConveyorManager>(conveyor);

        GameObject node = EngineLoop.CreatePrefab("Electric Tower");
        // The manager sets a node half a unit below its point; the beam leaves the top, half a unit above the floor, as the editor's preview draws it.
        Transform emission = Part<Transform>(node, "Emission Point");
        emission.localPosition = Vector3.up;
        Add<ElectricTower>(node, "particles", Part<ParticleSystem>(node, "Particles"), "emissionPoint", emission);
        GameObject beam = EngineLoop.CreatePrefab("Electric Connection");
        Add<FMODUnity.StudioEventEmitter>(beam);
        Add<ElectricConnection>(beam, "line1", Part<LineRenderer>(beam, "Line 1"), "line2", Part<LineRenderer>(beam, "Line 2"),
            "line3", Part<LineRenderer>(beam, "Line 3"), "anticipationSparks", Part<ParticleSystem>(beam, "Sparks"), "collisionMask", hazardMask.Variable);
        GameObject towers = Hazard("ElectricTowerManager");
        Add<ElectricTowerManager>(towers, "rngSeed", entitySeed, "electricConnectionPrefab", beam.GetComponent<ElectricConnection>(), "nodePrefab", node);
        Add<Network_ElectricTowerManager>(towers);

        GameObject segment = EngineLoop.CreatePrefab("Ring Connection");
        Add<LineRenderer>(segment);
        // A segment breaks on blockers and the ground and hurts tanks.
        Add<RingConnection>(segment, "trail", Part<ParticleSystem>(segment, "Trail"), "death", Part<ParticleSystem>(segment, "Death"),
            "sizeOverTime", curve.Variable, "worldCollisionMask", (LayerMask)(1 << 12 | 1 << 13), "playerCollisionMask", (LayerMask)(1 << 8));
        GameObject ring = Hazard("ElectricRing");
        // The pulsator's collider is an interactable (shots report their hits to it on that layer).
        SphereCollider pulsator = Part<SphereCollider>(ring, "Trigger");
        pulsator.isTrigger = true;
        GameObject trigger = pulsator.gameObject;
        trigger.layer = 14;
        Add<InteractableCollider>(trigger);
        Add<IC_GeneralTrigger>(trigger);
        // Its ring spreads half a unit above the floor, as the towers' beams run.
        Transform ringEmission = Part<Transform>(ring, "Emission Point");
        ringEmission.localPosition = new Vector3(0, 0.5f, 0);
        Add<ElectricRing>(ring, "density", 8, "ringConnectionPrefab", segment.GetComponent<RingConnection>(), "emissionPoint", ringEmission,
            "pulsatorRetractionAnimCurve", curve, "slammer", Part<Transform>(ring, "Slammer"));
        Add<Network_ElectricRing>(ring);

        GameObject spikes = Hazard("FloorSpikeManager");
        Add<FloorSpikeManager>(spikes, "tanks", TankList, "seed", entitySeed, "normalSpikePrefab", Spikes("Normal", 4), "halvedSpikePrefab", Spikes("Halved", 2),
            "singleSpikePrefab", Spikes("Single", 1));
        Add<Network_FloorSpikeManager>(spikes);

        ObjectPool explosions = new ObjectPool(Effect("Bomb Explosion").gameObject, 2) { DisplayName = "Bomb Explosion" };
        Resources.Register(AssetPathsUtil.objectPools + "/Bomb Explosion", explosions);
        GameObject bomb = EngineLoop.CreatePrefab("Time Bomb");
        // The bomb adds its own gravity (FallingTimeBomb.FixedUpdate).
        Add<Rigidbody>(bomb).useGravity = false;
        Add<SphereCollider>(bomb);
        Add<FallingTimeBomb>(bomb, "visual", Part<MeshRenderer>(bomb, "Visual").transform, "scaleCurve", curve, "bounceCurve", fall,
            "explosionPool", explosions, "landingParticle", Part<ParticleSystem>(bomb, "Landing"));
        Resources.Register("Hazards/TimeBomb", bomb);
        GameObject bombs = Hazard("FallingHazardManager");
        Add<FallingHazardManager>(bombs, "seed", entitySeed, "layermask", hazardMask);
        Add<Network_FallingHazardManager>(bombs);

        GameObject roller = EngineLoop.CreatePrefab("Rolling Hazard");
        roller.layer = LayerMask.NameToLayer("HazardLayer");
        // The traffic's vehicles: a level crossing closes while one is on it.
        roller.tag = TagsAndLayersUtil.train;
        SphereCollider ball = Add<SphereCollider>(roller);
        ball.isTrigger = true;
        ball.center = new Vector3(0, 0.5f, 0);
        Add<RollingHazard>(roller, "visual", Part<Transform>(roller, "Visual"), "deathParticle", Effect("Rolling Hazard Death").gameObject, "impactRadius", 2f);
        GameObject rolling = Hazard("RollingHazardManager");
        Add<RollingHazardManager>(rolling, "seed", entitySeed, "objectPrefab", roller, "poolCount", 3, "poolParent", Part<Transform>(rolling, "Pool"),
            "objectList", Asset<GameObjectRuntimeSet>(null));
        Add<Network_RollingHazardManager>(rolling);

        GameObject crusher = Hazard("Crusher");
        Transform piston = Part<Transform>(crusher, "Piston");
        // The head hurts what it hits once the crusher turns its collider on.
        Hurts(Part<BoxCollider>(piston.gameObject, "Piston Head").gameObject);
        Add<Crusher>(crusher, "interval", 5f, "crushers", new List<Transform> { piston }, "explosionParticle", Part<ParticleSystem>(crusher, "Explosion"),
            "anticipationCurve", curve, "retractCurve", fall);
        Add<Network_Crusher>(crusher);

        GameObject meteor = EngineLoop.CreatePrefab("Meteor");
        Add<Meteor>(meteor, "impactRadius", 2f);
        GameObject meteors = Hazard("MeteorController");
        Add<MeteorController>(meteors, "seed", entitySeed, "meteorPrefab", meteor, "anticipationParticle", Effect("Meteor Marker").gameObject,
            "scorchParticle", Effect("Meteor Scorch").gameObject, "explotionParticle", Effect("Meteor Explosion").gameObject);
        Add<Network_MeteorController>(meteors);

        GameObject stone = EngineLoop.CreatePrefab("Volcano Stone");
        // A shot: on the projectile layer, which its collision mask leaves out, so stones in flight don't hit each other.
        stone.layer = 10;
        // It finds what it hits by its own sweep; the stones spat one after another from one point pass each other.
        Add<SphereCollider>(stone).isTrigger = true;
        Add<Rigidbody>(stone);
        Add<VolcanoStone>(stone, "targetMarker", Part<Transform>(stone, "Target Marker").gameObject, "trail", Part<ParticleSystem>(stone, "Trail"),
            "stoneExplosionPrefab", Effect("Stone Explosion").gameObject, "collisionMask", hazardMask);
        AnimationCurveVariable afterSpit = Asset<AnimationCurveVariable>("ScriptableObjects/Curves/VolcanoAfterSpit", "variable", new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(1, 1)));
        GameObject volcano = Hazard("Volcano");
        Add<BoltEntity>(volcano);
        Add<BoltSyncronizeTimer>(volcano);
        Add<Volcano>(volcano, "seed", entitySeed, "spawnpoint", Part<Transform>(volcano, "Spawnpoint"), "vulcanoStonePrefab", stone.GetComponent<VolcanoStone>(),
            "spitParticles", new[] { Part<ParticleSystem>(volcano, "Spit"), Part<ParticleSystem>(volcano, "Smoke") }, "vulcanoAnticipationAnimCurve", Asset<AnimationCurveVariable>(null, "variable", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1.3f))),
            "vulcanoAfterSpitAnimCurve", afterSpit, "motorShake", Part<MotorShake>(volcano, "Visual"), "volcanoSpitAnimPath", "ScriptableObjects/Curves/VolcanoAfterSpit");

        GameObject missile = EngineLoop.CreatePrefab("Death Box Missile");
        missile.layer = 10;
        Add<Rigidbody>(missile);
        Part<MeshFilter>(missile, "Mesh").mesh = new Mesh();
        foreach (string part in new[] { "LaunchTrail", "Boosters", "Burst" })
        {
            Part<ParticleSystem>(missile, part);
        }
        Add<RandomTargetMissile>(missile, "collisionMask", hazardMask, "targets", TankList, "duration", 1f, "startSpeed", 10f, "targetSpeed", 10f,
            "rotationSpeed", 2f, "rotationIncrease", 0.1f, "speedIncrease", 0.1f, "impactRadius", 1.5f, "useTargetMarker", true, "targetMarker", Marker("Death Box Marker"));
        GameObject box = Hazard("DeathBox");
        Add<FMODUnity.StudioEventEmitter>(box);
        Add<DeathBox>(box, "seed", entitySeed, "tanks", TankList, "objectList", Asset<GameObjectRuntimeSet>(null, "list", new List<GameObject> { missile }),
            "spawnedObjects", new List<GameObject>(), "visual", Part<Transform>(box, "Visual"), "visualMesh", Part<MeshFilter>(box, "Dummy Rocket"),
            "launchParticles", Part<ParticleSystem>(box, "Launch"), "spawnPoint", Part<Transform>(box, "Spawn Point"), "launchPoint", Part<Transform>(box, "Launch Point"),
            "visualCurve", curve, "shake", Part<MotorShake>(box, "Shake"), "shakeMultiplier", curve, "launchCurve", curve, "launchAnimDuration", 0.5f);
        Add<Network_DeathBox>(box);

        GameObject barrel = EngineLoop.CreatePrefab("Barrel");
        Add<BoxCollider>(barrel).center = new Vector3(0, 0.5f, 0);
        // Its body takes no gravity: the barrel stays where it is put, or where a conveyor carries it.
        Add<Rigidbody>(barrel).useGravity = false;
        Resources.Register("Hazards/Barrel", barrel);
        Add<Network_HazardSpawner>(Add<HazardSpawner>(Hazard("HazardSpawner"), "objectPath", "Hazards/Barrel").gameObject);

        GameObject onOff = Hazard("LaserOnOff");
        Add<BoltEntity>(onOff);
        Add<BoltSyncronizeTimer>(onOff);
        // Its beam runs half a unit above the floor, as the ring spreads, through a tank's body.
        Transform onOffSpawn = Part<Transform>(onOff, "Spawn Point");
        onOffSpawn.localPosition = new Vector3(0, 0.5f, 0);
        Add<LaserOnOff>(onOff, "laserPrefab", laser, "spawnPoint", onOffSpawn, "anticipationAnimCurve", curve, "visual", Part<Transform>(onOff, "Visual"));

        // Its range is a volume no ray stops at, so other beams pass through it; its base is what the editor picks.
        GameObject turret = Hazard("LaserTurret", false);
        turret.layer = LayerMask.NameToLayer("Ignore Raycast");
        PickBox(Part<Transform>(turret, "Base").gameObject);
        SphereCollider range = Add<SphereCollider>(turret);
        range.isTrigger = true;
        range.radius = 6f;
        Add<LaserTurret>(turret, "laserBeamPrefab", laser, "spawnPoint", Part<Transform>(turret, "Spawn Point"), "turretArms", new[] { Part<Transform>(turret, "Arm") },
            "anticipationAnim", curve);

        GameObject sweeper = Hazard("LaserTurretVacillating");
        Transform sweeperSpawn = Part<Transform>(sweeper, "Spawn Point");
        sweeperSpawn.localPosition = new Vector3(0, 0.5f, 0);
        Add<LaserTurretVacillating>(sweeper, "rotationFieldAngle", 60f, "delay", 0.5f, "laserBeamPrefab", laser, "spawnPoint", sweeperSpawn);

        GameObject magnet = Hazard("Magnet");
        Part<ParticleSystem>(magnet, "Magnetic Particles");
        Add<Magnet>(magnet, "layerMask", hazardMask);

        GameObject pillars = Hazard("MovingSpikePillar");
        Transform pillar = Part<RotateForever>(Part<Transform>(pillars, "Pillars").gameObject, "Pillar").transform;
        Transform waypoints = Part<Transform>(pillars, "Waypoints");
        foreach (Vector3 corner in new[] { new Vector3(-2, 0, -2), new Vector3(-2, 0, 2), new Vector3(2, 0, 2), new Vector3(2, 0, -2) })
        {
            Part<Transform>(waypoints.gameObject, "Waypoint").localPosition = corner;
        }
        pillar.localPosition = new Vector3(-2, 0, -2);
        Object.Instantiate(DamageZonePrefab, pillar).name = "Damage Zone";
        Add<MovingSpikePillar>(pillars, "pathingObjectParent", pillar.parent, "waypointParent", waypoints);

        GameObject saw = Hazard("PingPongObstacle");
        Transform blade = Part<RotationAroundAxis>(saw, "Sawblade").transform;
        Part<RotateForever>(blade.gameObject, "Blade");
        Object.Instantiate(DamageZonePrefab, blade).name = "Damage Zone";
        Part<ParticleSystem>(blade.gameObject, "Sparks");
        Add<PingPongObstacle>(saw, "obstacle", blade, "audioSource", Add<FMODUnity.StudioEventEmitter>(saw));
        Add<Network_MovingSawblade>(saw);

        GameObject bars = Hazard("DungeonBars");
        Add<BoltEntity>(bars);
        Add<BoltSyncronizeTimer>(bars);
        Transform open = Part<Transform>(bars, "Open Position");
        open.localPosition = new Vector3(0, 2.5f, 0);
        Add<DungeonBars>(bars, "blockingMask", hazardMask, "visual", Part<Transform>(bars, "Visual"), "openPos", open, "closePos", Part<Transform>(bars, "Closed Position"));

        GameObject plate = Hazard("DungeonTriggerButton", false);
        Add<BoxCollider>(plate).isTrigger = true;
        Add<DungeonTriggerButton>(plate, "visual", Part<Transform>(plate, "Visual"), "ableToActivate", hazardMask);

        // The floor tiles are what the level editor's click picks: flat, below the tile that lifts from each.
        GameObject floor = Hazard("Dungeon_AliveTiles", false);
        for (int i = 0; i < 3; i++)
        {
            BoxCollider floorTile = Part<BoxCollider>(floor, "Tile");
            floorTile.transform.localPosition = new Vector3(i * 2 - 2, 0, 0);
            floorTile.gameObject.layer = LayerMask.NameToLayer("InvisibleForCamera");
            floorTile.isTrigger = true;
            floorTile.center = new Vector3(0, 0.05f, 0);
            floorTile.size = new Vector3(2, 0.1f, 2);
        }
        Add<Dungeon_AliveTiles>(floor, "triggerMask", (LayerMask)(1 << 8));
        Add<Network_AliveTiles>(floor);
        GameObject tile = EngineLoop.CreatePrefab("dungeon_FlyingTiles_Single");
        tile.layer = 14;
        RotationAroundAxis tileVisual = Part<RotationAroundAxis>(tile, "Visual");
        tileVisual.enabled = false;
        Add<BoltEntity>(tile);
        Add<BoxCollider>(tile).enabled = false;
        // The tile is lifted by its transform and flies level (dungeon_SingleAliveTile.Init).
        Add<Rigidbody>(tile).useGravity = false;
        Add<InteractableCollider>(tile);
        Add<dungeon_SingleAliveTile>(tile, "destructable", Add<IC_Destructible>(tile, "visual", tileVisual.transform), "particle", Add<IC_Particle>(tile, "particlePrefab", Effect("Tile Break")),
            "rbodySync", Add<BoltSyncronizeRigidbody>(tile));
        BoltNetwork.RegisterPrefab(BoltPrefabs.dungeon_FlyingTiles_Single, tile);

        // The electric canon on its stand, a level entity of the electric theme.
        GameObject canon = Hazard("ElectricCanon", true, ObjectType.DEFAULT);
        Object.Instantiate(ElectricCanonPrefab, canon.transform).transform.localPosition = Vector3.up;
    }

    // A level entity prefab, registered where the loader finds it by its id. Unless its own collider
    // is there to be clicked, it holds the box the level editor's click picks it by: a trigger on the
    // InvisibleForCamera layer, which no hazard, shot or tank looks for.
    private static GameObject Hazard(string id, bool pickBox = true, ObjectType type = ObjectType.HAZARD)
    {
        GameObject prefab = EngineLoop.CreatePrefab(id);
        Add<LevelEntity>(prefab, "objectID", id, "type", type);
        if (pickBox)
        {
            PickBox(prefab);
        }
        Resources.Register("LevelEntities/" + id, prefab);
        return prefab;
    }

    private static void PickBox(GameObject target)
    {
        BoxCollider pick = Add<BoxCollider>(target);
        pick.isTrigger = true;
        pick.center = Vector3.up;
        pick.size = new Vector3(2, 2, 2);
        target.layer = LayerMask.NameToLayer("InvisibleForCamera");
    }

    // A part that hurts what it touches: an interactable collider with its damage.
    private static void Hurts(GameObject part)
    {
        part.layer = 14;
        Add<InteractableCollider>(part);
        Add<IC_Damage>(part);
    }

    private static T Part<T>(GameObject parent, string name) where T : Component
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(parent.transform);
        return typeof(T) == typeof(Transform) ? part.GetComponent<T>() : Add<T>(part);
    }

    private static ParticleSystem Effect(string name)
    {
        return Add<ParticleSystem>(EngineLoop.CreatePrefab(name));
    }

    // A spike tile with its holes (one per corner it covers), dust, collider and particle prefabs.
    private static GameObject Spikes(string name, int holes)
    {
        GameObject spikes = EngineLoop.CreatePrefab(name + " Spikes");
        Transform holesParent = Part<Transform>(spikes, "Holes");
        for (int i = 0; i < holes; i++)
        {
            Part<Transform>(holesParent.gameObject, "Hole");
        }
        // A tank that drives onto the tile starts trigger spikes (FloorSpikes.OnTriggerEnter).
        Add<BoxCollider>(spikes).isTrigger = true;
        // The spikes start lowered, their collider off; raised, they hurt what stands in them.
        BoxCollider spikeCollider = Part<BoxCollider>(spikes, "Spikes");
        spikeCollider.isTrigger = true;
        spikeCollider.enabled = false;
        Hurts(spikeCollider.gameObject);
        Add<FloorSpikes>(spikes, "spikeHolesParent", holesParent, "timedSpikeParticles", Effect("Timed Spike Dust"), "triggerSpikeParticles", Effect("Trigger Spike Dust"),
            "activateParticle", Part<ParticleSystem>(spikes, "Activate"), "spikeCollider", spikeCollider);
        return spikes;
    }

    private static LaserBeam LaserBeamPrefab()
    {
        GameObject beam = EngineLoop.CreatePrefab("Laser Beam");
        Add<LineRenderer>(beam);
        Add<FMODUnity.StudioEventEmitter>(beam);
        return Add<LaserBeam>(beam, "range", 20f, "collisionMask", hazardMask, "damageMask", hazardMask, "spark", Part<ParticleSystem>(beam, "Spark"),
            "muzzleFlash", Part<Transform>(beam, "Muzzle Flash").gameObject, "scorchmarkPainter", Add<SplatTexturePainter>(Part<Transform>(beam, "Scorch Marks").gameObject,
            "splatTexture", Asset<SplatTextureVariable>(null)));
    }
}
