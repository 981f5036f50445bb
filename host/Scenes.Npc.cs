using Pathfinding;
using UnityEngine;

/// <summary>
/// The bots' and the level props' part: the NPC tank prefab (the player tank with a Seeker), and in
/// "Lobby Intro" the host's bot menu and the A* object that rescans the grid when a level has
/// loaded; the interactables and decorations levels hold (those the themes' levels place are level
/// entities), the Krokogator the egg hatches and the seeker drone with its strategy assets.
/// </summary>
public static partial class Scenes
{
    public static GameObject DestructiblePrefab;
    public static GameObject DamageZonePrefab;
    public static GameObject PushButtonPrefab;
    public static GameObject PinballBumperPrefab;
    public static GameObject SlipperyBlockPrefab;
    public static GameObject FallingTreePrefab;
    public static GameObject SkullPrefab;
    public static GameObject KrokogatorPrefab;
    public static GameObject SeekerDronePrefab;
    public static AIMovementStrategy FollowDirection;
    public static AIMovementStrategy CopyPosition;
    public static AITargetingStrategy TargetWithinRange;
    public static AITargetingStrategy SpecificTarget;

    private static void CreateNpcAssets(WeaponInstallation barrel, WeaponInstallation addon)
    {
        GameObject npcTank = CreateTankPrefab("NPC Tank", barrel, addon);
        Add<Seeker>(npcTank);
        BoltNetwork.RegisterPrefab(BoltPrefabs.NPC_Tank, npcTank);
        CreateInteractables();
        CreateDecorations();
        CreateKrokogator();
        CreateSeekerDrone();
    }

    private static void BuildNpcObjects()
    {
        GameObject serverMenu = Obj("ServerMenu");
        Add<ServerMenu>(serverMenu, "informationText", Obj("Information Text", serverMenu.transform));
        GameObject astar = Obj("A*");
        Add<PathfindingGridUpdater>(astar);
        Activate(serverMenu, astar);
    }

    // An interactable: its collider on the InteractableCollider layer and the InteractableCollider
    // that hands the collider's callbacks to the IC components beside it.
    private static GameObject Interactable(string name)
    {
        GameObject prop = EngineLoop.CreatePrefab(name);
        prop.layer = 14;
        Add<BoxCollider>(prop);
        Add<InteractableCollider>(prop);
        return prop;
    }

    private static GameObject ParticlesPrefab(string name)
    {
        GameObject particles = EngineLoop.CreatePrefab(name);
        Add<ParticleSystem>(particles);
        return particles;
    }

    // A prop the themes' levels place, a level entity of its own; what a tank's or a shot's hit on it
    // counts for, if anything.
    private static GameObject LevelProp(GameObject prop, string id, InteractableColliderType? stat = null)
    {
        Add<LevelEntity>(prop, "objectID", id, "type", ObjectType.DEFAULT);
        if (stat != null)
        {
            Set(prop.GetComponentInChildren<InteractableCollider>(true), "countStat", true, "statType", stat.Value);
        }
        Resources.Register("LevelEntities/" + id, prop);
        return prop;
    }

    private static GameObject Destructible(string name)
    {
        GameObject prop = Interactable(name);
        Add<IC_Particle>(prop, "particlePrefab", ParticlesPrefab("Break Particles").GetComponent<ParticleSystem>());
        Add<IC_Destructible>(prop, "visual", Obj("Visual", prop.transform).transform, "debrisPrefab", EngineLoop.CreatePrefab("Debris"));
        return prop;
    }

    private static void CreateInteractables()
    {
        DestructiblePrefab = Destructible("Destructible");
        // The dungeon's urn of coins, the natural theme's outhouse and the ice theme's snowman.
        LevelProp(Destructible("Urn"), "Urn", InteractableColliderType.URNE_COIN);
        LevelProp(Destructible("Outhouse"), "Outhouse", InteractableColliderType.OUTHOUSE);
        LevelProp(Destructible("Snowman"), "Snowman", InteractableColliderType.FROSTY);

        DamageZonePrefab = Interactable("Damage Zone");
        DamageZonePrefab.GetComponent<BoxCollider>().isTrigger = true;
        Add<IC_Damage>(DamageZonePrefab);

        PushButtonPrefab = Interactable("Push Button");
        PushButtonPrefab.GetComponent<BoxCollider>().isTrigger = true;
        Add<ICV_Button>(PushButtonPrefab, "buttonAnimator", Add<Animator>(Obj("Button", PushButtonPrefab.transform)));
        LevelProp(PushButtonPrefab, "PushButton");

        PinballBumperPrefab = Interactable("Pinball Bumper");
        PinballBumperPrefab.GetComponent<BoxCollider>().isTrigger = true;
        Transform frame = Obj("Frame", PinballBumperPrefab.transform).transform;
        Transform bumper = Obj("Bumper", PinballBumperPrefab.transform).transform;
        Material glow = new Material((Shader)null);
        glow.SetFloat("_EmissiveMultiplier", 1f);
        Add<MeshRenderer>(Obj("Frame Star", frame), "shared", new[] { glow });
        Add<MeshRenderer>(Obj("Bumper Rim", bumper), "shared", new[] { glow });
        Add<PinballBumperVisual>(PinballBumperPrefab, "frameVisual", frame, "frameStarVisual", frame.Find("Frame Star"),
            "bumperVisual", bumper, "bumperRimVisual", bumper.Find("Bumper Rim"), "bumperAnimation", Asset<AnimationCurveVariable>(null,
                "variable", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0))));
        LevelProp(PinballBumperPrefab, "PinballBumper", InteractableColliderType.BUMPER);

        // Tanks push the block through its trigger; it slides on the floor, upright.
        SlipperyBlockPrefab = Interactable("Slippery Block");
        SlipperyBlockPrefab.GetComponent<BoxCollider>().isTrigger = true;
        Add<Rigidbody>(SlipperyBlockPrefab).constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX
            | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        Add<Triggerable_Slippery>(SlipperyBlockPrefab);
        // The push is the tank's travel in a step (a tenth of a unit or so) times the curve: a few units a second.
        Add<SlipperyBlock>(SlipperyBlockPrefab, "movementMultiplierCurve", new AnimationCurve(new Keyframe(0, 50), new Keyframe(1, 50)), "movementMultiplier", 1f);
        LevelProp(SlipperyBlockPrefab, "SlipperyBlock");
    }

    private static void CreateDecorations()
    {
        // A tank or a shot breaks the tree; it lands on the ground or a blocker. Its triggers are on a
        // kinematic body: the top falls by its transform.
        FallingTreePrefab = EngineLoop.CreatePrefab("Falling Tree");
        Transform pivot = Obj("Pivot", FallingTreePrefab.transform).transform;
        GameObject top = Obj("Top", FallingTreePrefab.transform);
        top.transform.localPosition = new Vector3(0, 3, 0);
        Add<MeshRenderer>(top);
        Add<Rigidbody>(FallingTreePrefab).isKinematic = true;
        Add<SphereCollider>(FallingTreePrefab).isTrigger = true;
        Add<BoxCollider>(top).isTrigger = true;
        Add<FallingTree>(FallingTreePrefab, "visualTop", top.transform, "visualBottom", Obj("Bottom", FallingTreePrefab.transform).transform,
            "pivotPoint", pivot, "rbody", FallingTreePrefab.GetComponent<Rigidbody>(), "stun", true,
            "layers", Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 8 | 1 << 10)),
            "startCollider", FallingTreePrefab.GetComponent<SphereCollider>(), "fallingCollider", top.GetComponent<BoxCollider>(),
            "breakParticle", ParticlesPrefab("Tree Break"), "landingParticle", ParticlesPrefab("Tree Landing"));
        LevelProp(FallingTreePrefab, "FallingTree");

        // The skull falls and shatters on what it hits into shards that fall in turn; each shard's
        // trigger puffs dust once it reaches the ground.
        GameObject shards = EngineLoop.CreatePrefab("Skull Shards");
        for (int i = 0; i < 3; i++)
        {
            GameObject shard = Obj("Shard " + i, shards.transform);
            Add<Rigidbody>(shard);
            Add<SphereCollider>(shard).isTrigger = true;
            Add<ParticleOnCollision>(shard, "collisionParticlePrefab", ParticlesPrefab("Dust").GetComponent<ParticleSystem>(),
                "collisionMask", (LayerMask)(1 << 13));
        }
        SkullPrefab = Skull(shards);
        // The dungeon's skull rests where it is put till a tank or a shot knocks it.
        LevelProp(Skull(shards), "Skull").GetComponent<Rigidbody>().isKinematic = true;
    }

    private static GameObject Skull(GameObject shards)
    {
        GameObject skull = EngineLoop.CreatePrefab("Skull");
        Add<Rigidbody>(skull);
        Add<SphereCollider>(skull);
        Add<ShatterOnCollision>(skull, "shatteredPrefab", shards);
        return skull;
    }

    // The creature the Krokogator egg hatches: the server's brain and the clients' dummy on one
    // network prefab, a body of torso, head, legs and tail that shakes while it runs, and a biting
    // dummy shown instead of the body while it hangs on a tank.
    private static void CreateKrokogator()
    {
        KrokogatorPrefab = EngineLoop.CreatePrefab("Krokogator");
        Transform root = KrokogatorPrefab.transform;
        Add<BoltEntity>(KrokogatorPrefab);
        // It moves by its body's velocity and adds its own gravity.
        Add<Rigidbody>(KrokogatorPrefab).useGravity = false;
        // It runs 0.3 up (KrokogatorBehaviour.ApplyGravity); its body rests on the ground.
        Add<BoxCollider>(KrokogatorPrefab).center = new Vector3(0, 0.2f, 0);
        Transform visual = Obj("Visual", root).transform;
        Transform jump = Obj("Jump", visual).transform;
        GameObject body = Obj("Body", jump);
        GameObject torso = Obj("Torso", body.transform);
        KrokogatorHead head = KrokogatorHeadPart(torso.transform, "Head");
        var legs = new KrokogatorLegStepper[4];
        for (int i = 0; i < legs.Length; i++)
        {
            legs[i] = Add<KrokogatorLegStepper>(Obj("Leg " + i, torso.transform), "offset", i * Mathf.PI / 2);
        }
        Add<KrokogatorTail>(torso, "krokoHead", head, "tail1", Obj("Tail 1", torso.transform).transform, "tail2", Obj("Tail 2", torso.transform).transform);
        GameObject bitingDummy = Obj("Biting Dummy", root);
        bitingDummy.SetActive(false);
        ParticleSystem stunned = Add<ParticleSystem>(Obj("Stunned Particles", root));
        ParticleSystem destroyed = Add<ParticleSystem>(Obj("Destroyed Particles", root));
        LayermaskVariable world = Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 12 | 1 << 13));
        Add<KrokogatorBehaviour>(KrokogatorPrefab, "legs", legs, "head", head, "torso", Add<KrokogatorTorso>(torso), "shaker", Add<MotorShake>(body),
            "worldCollisionMask", world, "secondarySpeedCurve", curve, "targetSearchLayerMask", Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 8)),
            "attackLayerMask", Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 8 | 1 << 12 | 1 << 13)), "searchTempTarget", Obj("Search Target", root).transform,
            "leapLerpCurve", curve, "jumpTransform", jump, "stunnedParticles", stunned, "legsAudioSource", Add<FMODUnity.StudioEventEmitter>(KrokogatorPrefab),
            "leapStartPointTrans", Obj("Leap Start", root).transform, "leapEndPointTrans", Obj("Leap End", root).transform,
            "stunImpactPointTrans", Obj("Stun Impact", root).transform, "destroyedParticle", destroyed);
        Add<KrokogatorDummyBehaviour>(KrokogatorPrefab, "legs", legs, "head", head, "torso", torso.GetComponent<KrokogatorTorso>(), "shaker", body.GetComponent<MotorShake>(),
            "jumpTransform", jump, "stunnedParticles", stunned, "tanks", TankList, "bitingDummyTrans", bitingDummy.transform,
            "bitingDummyHead", KrokogatorHeadPart(bitingDummy.transform, "Head"), "destroyedParticle", destroyed);
        Add<Network_KrokogatorBehaviour>(KrokogatorPrefab, "krokogatorVisualMain", visual);
        BoltNetwork.RegisterPrefab(BoltPrefabs.Bolt_Krokogator, KrokogatorPrefab);

        // The egg the Krokogator addon fires hatches the creature.
        Add<Network_KrokogatorEggShot>(Resources.Load<ObjectPool>(AssetPathsUtil.objectPools + "/Krokogator").Prefab);
    }

    private static KrokogatorHead KrokogatorHeadPart(Transform torso, string name)
    {
        GameObject head = Obj(name, torso);
        return Add<KrokogatorHead>(head, "upperJaw", Obj("Upper Jaw", head.transform).transform, "jawRotationCurve", curve);
    }

    // The factory's seeker drone, a network entity that levels place, with the strategy assets it
    // can be given: it chases (or follows the trail of) what its targeting finds, behind blockers
    // nothing is found, and what enters or hits its stun trigger stuns it.
    private static void CreateSeekerDrone()
    {
        LayermaskVariable blockers = Asset<LayermaskVariable>(null, "variable", (LayerMask)(1 << 12));
        FollowDirection = Asset<MovementStrategy_FollowDirection>(null, "moveSpeed", 6f);
        CopyPosition = Asset<MovementStrategy_CopyPosition>(null, "moveSpeed", 6f);
        TargetWithinRange = Asset<TargetingStrategy_WithinRange>(null, "tanks", TankList, "collisionMask", blockers);
        SpecificTarget = Asset<TargetingStrategy_SpecificTarget>(null, "tanks", TankList, "collisionMask", blockers);

        SeekerDronePrefab = EngineLoop.CreatePrefab("Seeker Drone");
        Add<BoltEntity>(SeekerDronePrefab);
        // It hovers and moves its body itself.
        Add<Rigidbody>(SeekerDronePrefab).useGravity = false;
        Add<FMODUnity.StudioEventEmitter>(SeekerDronePrefab);
        // The stun trigger is the drone's body, floating over the ground at a turret's height.
        GameObject stunTrigger = Obj("Stun Trigger", SeekerDronePrefab.transform);
        stunTrigger.transform.localPosition = new Vector3(0, 0.6f, 0);
        stunTrigger.layer = 14;
        Add<SphereCollider>(stunTrigger).isTrigger = true;
        Add<InteractableCollider>(stunTrigger);
        Add<IC_GeneralTrigger>(stunTrigger);
        Transform visual = Obj("Visual", SeekerDronePrefab.transform).transform;
        Add<RotationAroundAxis>(Obj("Sawblade", visual), "rpm", 120f);
        Add<SeekerDrone>(SeekerDronePrefab, "accelerationCurve", curve, "deAccelerationCurve", curve, "rotationCurve", curve, "stunCurve", curve,
            "movement", FollowDirection, "targeting", TargetWithinRange, "visual", visual,
            "foundTargetParticle", Add<ParticleSystem>(Obj("Found Target", visual)), "lostTargetParticle", Add<ParticleSystem>(Obj("Lost Target", visual)),
            "stunParticle", Add<ParticleSystem>(Obj("Stunned", visual)));
        LevelProp(SeekerDronePrefab, "SeekerDrone", InteractableColliderType.DRONE);
    }
}
