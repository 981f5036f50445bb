using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// The bots, the level props, the Krokogator and the seeker drone, from the host's prefabs.
public class NpcTests : GameTest
{
    public NpcTests()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
    }

    private static TankBehaviour Tank(Players player) => Scenes.TankList.GetTank(player).Tank;

    // Physics raising a message on every component of the object that has it.
    private static void Raise(GameObject target, string message, params object[] args)
    {
        foreach (MonoBehaviour behaviour in target.GetComponentsInChildren<MonoBehaviour>(true))
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (behaviour.gameObject == target && method?.GetParameters().Length == args.Length)
            {
                method.Invoke(behaviour, args);
            }
        }
    }

    private static GameObject Place(GameObject prefab, Vector3 position)
    {
        GameObject prop = Object.Instantiate(prefab, position, Quaternion.identity);
        EngineLoop.RunFrame();
        return prop;
    }

    [Fact]
    public void ADestructibleBreaksWhereItIsHitAndWhenForced()
    {
        GameObject crate = Place(Scenes.DestructiblePrefab, new Vector3(3, 0, 3));
        GameObject breaker = null;
        crate.GetComponent<IC_Destructible>().OnDestructed += other => breaker = other;
        TankBehaviour tank = Tank(Players.PLAYER1);

        Raise(crate, "OnTriggerEnter", tank.GetComponent<Collider>());

        Assert.Same(tank.gameObject, breaker);
        Assert.False(crate.transform.Find("Visual").gameObject.activeSelf);
        Assert.False(crate.GetComponent<Collider>().enabled);
        GameObject debris = GameObject.Find("Debris(Clone)");
        Assert.True(debris.activeSelf);
        Assert.Equal(new Vector3(3, 0, 3), debris.transform.position);

        // A copy told of a break (a client's copy of a spawned hazard) breaks without a hit.
        GameObject other = Place(Scenes.DestructiblePrefab, new Vector3(-3, 0, 3));
        other.GetComponent<IC_Destructible>().ForceDestroy();
        Assert.False(other.transform.Find("Visual").gameObject.activeSelf);
        Assert.False(other.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void APushButtonPressesWhileSomethingStandsOnIt()
    {
        GameObject button = Place(Scenes.PushButtonPrefab, Vector3.zero);
        ICV_Button icv = button.GetComponent<ICV_Button>();
        int pressed = 0, released = 0;
        ((UnityEvent)typeof(ICV_Button).GetField("OnButtonPressed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(icv)).AddListener(() => pressed++);
        ((UnityEvent)typeof(ICV_Button).GetField("OnButtonReleased", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(icv)).AddListener(() => released++);
        Collider tank = Tank(Players.PLAYER1).GetComponent<Collider>();

        Raise(button, "OnTriggerEnter", tank);
        Assert.Equal((1, 0), (pressed, released));
        Raise(button, "OnTriggerExit", tank);
        Assert.Equal((1, 1), (pressed, released));
    }

    [Fact]
    public void APinballBumperPulsesWhenHitAndSettles()
    {
        GameObject bumper = Place(Scenes.PinballBumperPrefab, Vector3.zero);
        Transform ball = bumper.transform.Find("Bumper");
        Material glow = bumper.transform.Find("Bumper/Bumper Rim").GetComponent<MeshRenderer>().material;

        Raise(bumper, "OnTriggerEnter", Tank(Players.PLAYER1).GetComponent<Collider>());
        EngineLoop.RunFrames(12);
        Assert.Equal(new Vector3(2, 1, 2), ball.localScale);
        Assert.Equal(4f, glow.GetFloat("_EmissiveMultiplier"));
        Assert.Equal(0f, bumper.transform.Find("Frame").localScale.y, 3);

        EngineLoop.RunFrames(12);
        Assert.Equal(Vector3.one, ball.localScale);
        Assert.Equal(1f, glow.GetFloat("_EmissiveMultiplier"));
    }

    [Fact]
    public void ASlipperyBlockSlidesFromATankThatDrivesIntoIt()
    {
        GameObject block = Place(Scenes.SlipperyBlockPrefab, new Vector3(0, 0, 2));
        Rigidbody body = block.GetComponent<Rigidbody>();
        Assert.Equal(5f, body.drag);

        block.GetComponent<Triggerable>().Trigger(true);
        Assert.Equal(0.3f, body.drag);

        TankBehaviour tank = Tank(Players.PLAYER1);
        tank.transform.position = Vector3.zero;
        tank.currentVelocity = new Vector3(0, 0, 15);
        Raise(block, "OnTriggerEnter", tank.GetComponent<Collider>());
        Assert.Equal(new Vector3(0, 0, 15), body.velocity);
    }

    [Fact]
    public void ATreeATankDrivesIntoStunsItFallsAwayAndShakesTheCameraWhereItLands()
    {
        GameObject tree = Place(Scenes.FallingTreePrefab, Vector3.zero);
        Transform top = tree.transform.Find("Top");
        TankBehaviour tank = Tank(Players.PLAYER1);
        tank.transform.position = new Vector3(-2, 0, 0);

        Raise(tree, "OnTriggerEnter", tank.GetComponent<Collider>());
        Assert.Equal(0.6f, tank.StunMultiplier, 3);
        Assert.True(tree.transform.Find("Tree Break(Clone)").GetComponent<ParticleSystem>().isPlaying);
        EngineLoop.RunFrames(60);
        Assert.True(top.position.x > 1 && top.position.y < 3);

        Raise(tree, "OnTriggerEnter", new GameObject("Ground") { layer = 13 }.AddComponent<BoxCollider>());
        EngineLoop.RunFrame();
        Assert.True(tree.transform.Find("Tree Landing(Clone)").GetComponent<ParticleSystem>().isPlaying);
        Assert.False(top.GetComponent<MeshRenderer>().enabled);
        Assert.False(top.GetComponent<Collider>().enabled);
        Assert.NotEqual(Vector3.zero, Camera.main.transform.parent.GetComponent<ScreenShaker>().FinalPositionalShake);
    }

    [Fact]
    public void ASkullShattersIntoShardsThatPuffDustOnTheGroundOnly()
    {
        GameObject skull = Place(Scenes.SkullPrefab, new Vector3(1, 2, 1));
        Raise(skull, "OnCollisionEnter");
        EngineLoop.RunFrame();

        Assert.True(skull == null);
        GameObject shards = GameObject.Find("Skull Shards(Clone)");
        Assert.Equal(new Vector3(1, 2, 1), shards.transform.position);
        GameObject shard = shards.transform.GetChild(0).gameObject;
        Raise(shard, "OnTriggerEnter", Tank(Players.PLAYER1).GetComponent<Collider>());
        Assert.True(shard.GetComponent<Collider>().enabled);

        GameObject ground = new GameObject("Ground") { layer = 13 };
        Raise(shard, "OnTriggerEnter", ground.AddComponent<BoxCollider>());
        Assert.False(shard.GetComponent<Collider>().enabled);
        ParticleSystem dust = Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Dust(Clone)" && p.isPlaying);
        Assert.Equal(shard.transform.position, dust.transform.position);
    }

    [Fact]
    public void ADamageZoneHitsWhatEntersOrStaysWhileItDealsDamage()
    {
        GameObject zone = Place(Scenes.DamageZonePrefab, Vector3.zero);
        TankBehaviour tank = Tank(Players.PLAYER1);
        var damages = new System.Collections.Generic.List<Damage>();
        tank.OnDamageTaken += damages.Add;

        zone.GetComponent<IC_Damage>().DealDamage = false;
        Raise(zone, "OnTriggerEnter", tank.GetComponent<Collider>());
        Assert.Empty(damages);

        zone.GetComponent<IC_Damage>().DealDamage = true;
        Raise(zone, "OnTriggerStay", tank.GetComponent<Collider>());
        Damage damage = Assert.Single(damages);
        Assert.Equal((Players.NONE, Hazard.weaponID, 5f), (damage.Attacker, damage.WeaponID, damage.HitPoints));
    }

    private static void Call(object target, string method, params object[] args)
    {
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    [Fact]
    public void AKrokogatorEggHatchesACreatureThatWakesSearchesAndBitesATank()
    {
        Press(1, RewiredInputStrings.lobbyJoin);
        TankShooting shooting = Tank(Players.PLAYER1).GetComponent<TankShooting>();
        shooting.SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/Krokogator"));
        EngineLoop.RunFrames(60);
        shooting.FireAddonWeapon();
        EngineLoop.RunFrame();

        // The egg fired spawns its creature out of sight and places it where it lands.
        KrokogatorBehaviour krokogator = Object.FindObjectOfType<KrokogatorBehaviour>();
        Assert.Equal((Players.PLAYER1, 24, new Vector3(200, 0, 200)), (krokogator.owner, krokogator.ShotInfo.weaponID, krokogator.transform.position));
        KrokogatorEggShot egg = Object.FindObjectOfType<KrokogatorEggShot>();
        Call(egg, "CheckCollision", new RaycastHit { collider = new GameObject("Ground") { layer = 13 }.AddComponent<BoxCollider>(), point = new Vector3(0, 0, 3) });
        Assert.Equal(new Vector3(0, 0.3f, 3), krokogator.transform.position);
        Assert.Equal(KrokogatorBehaviour.KrokogatorState.IDLE, krokogator.GetKrokogatorState());
        EngineLoop.RunFrames(130);
        Assert.Equal(KrokogatorBehaviour.KrokogatorState.SEARCHING, krokogator.GetKrokogatorState());

        // What its bite ray finds: the second tank's hull, one unit behind its centre.
        TankBehaviour victim = Tank(Players.PLAYER2);
        Call(krokogator, "ChangeKrokogatorState", KrokogatorBehaviour.KrokogatorState.BITING_TARGET);
        SetField(krokogator, "biteTargetTank", victim);
        SetField(krokogator, "chaseTarget", victim.TankHull);
        SetField(krokogator, "bitePositionOffset", new Vector3(0, 0, -1));
        EngineLoop.RunFrame();

        Assert.Equal(victim.TankHull.position + new Vector3(0, 0.23f, -1.3f), krokogator.transform.position);
        Assert.Equal(0, victim.TankProperties.Health);
        ImpactData.SingleData bite = Assert.Single(krokogator.ShotInfo.impactData);
        Assert.Equal((Players.PLAYER1, Players.PLAYER2, true, 5), (bite.attacker, bite.victim, bite.deadlyImpact, bite.hitPoints));
        Assert.Equal(KrokogatorBehaviour.KrokogatorState.RECOVER_FROM_BITE, krokogator.GetKrokogatorState());
        EngineLoop.RunFrames(70);
        Assert.Equal(KrokogatorBehaviour.KrokogatorState.SEARCHING, krokogator.GetKrokogatorState());
    }

    [Fact]
    public void AKrokogatorDummyShakesOnlyWhileChasingAndHangsOnTheTankItBites()
    {
        GameObject krokogator = Object.Instantiate(Scenes.KrokogatorPrefab);
        // A client's copy, as Bolt's attach leaves it: the dummy runs and the state comes from the server.
        krokogator.GetComponent<KrokogatorBehaviour>().enabled = false;
        krokogator.GetComponent<Network_KrokogatorBehaviour>().enabled = false;
        KrokogatorDummyBehaviour dummy = krokogator.GetComponent<KrokogatorDummyBehaviour>();
        Transform body = krokogator.transform.Find("Visual/Jump/Body");
        EngineLoop.RunFrame();

        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.CHASING);
        dummy.TargetDirection = Vector3.right;
        EngineLoop.RunFrames(3);
        Assert.NotEqual(Vector3.zero, body.localPosition);
        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.SEARCHING);
        EngineLoop.RunFrames(3);
        Assert.Equal(Vector3.zero, body.localPosition);

        Transform hull = Tank(Players.PLAYER1).TankHull;
        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.BITING_TARGET);
        dummy.SetBiteTarget((int)Players.PLAYER1, new Vector3(0, 0, -1));
        EngineLoop.RunFrame();
        Transform biting = krokogator.transform.Find("Biting Dummy");
        Assert.False(body.gameObject.activeSelf);
        Assert.True(biting.gameObject.activeSelf);
        Assert.Equal(hull.position + new Vector3(0, 0.3f, -1.3f), biting.position);

        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.RECOVER_FROM_BITE);
        Assert.True(body.gameObject.activeSelf);
        Assert.False(biting.gameObject.activeSelf);
    }

    // The host's bot menu: hold the server-menu button and let go of add-bot.
    private static TankBehaviour AddBot()
    {
        EngineLoop.RunFrames(30);
        Player host = ReInput.players.GetPlayer(0);
        host.Press(RewiredInputStrings.lobbyServerMenu);
        EngineLoop.RunFrame();
        Press(0, RewiredInputStrings.lobbyAddBot);
        EngineLoop.RunFrame();
        host.Release(RewiredInputStrings.lobbyServerMenu);
        return TankSpawner.NPCTanks[^1];
    }

    // Runs frames until the condition holds (bots draw from a generator the game seeds from the clock).
    private static void RunUntil(System.Func<bool> condition)
    {
        for (int frame = 0; frame < 900 && !condition(); frame++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(condition());
    }

    [Fact]
    public void ABotFromTheHostMenuAimsAndFiresAtThePlayer()
    {
        TankBehaviour bot = AddBot();
        Assert.IsType<NPCTank_Input>(bot.GetComponent<TankInput>().InputStrategy);
        Assert.Equal(new[] { Players.PLAYER2 }, Scenes.TankList.NPCTanks);

        SC_Main shell = null;
        RunUntil(() => (shell = System.Array.Find(Object.FindObjectsOfType<SC_Main>(), s => s.Owner == Players.PLAYER2 && s.gameObject.activeSelf)) != null);
        // The shell's line passes the player within a tank's width.
        Vector3 line = shell.GetComponent<Rigidbody>().velocity.normalized;
        Assert.True(Vector3.Cross(line, Tank(Players.PLAYER1).transform.position - shell.transform.position).magnitude < 1.5f);
    }

    [Fact]
    public void ABotInAMatchCollectsThePowerupThenChasesThePlayer()
    {
        TankBehaviour bot = AddBot();
        // Ready with the bot counted: the level loads and its grid is rescanned.
        Press(0, RewiredInputStrings.lobbyReadyUp);
        EngineLoop.RunFrames(300);
        Assert.Equal(GameState.PLAYING, GameManager.gameState);
        Assert.Contains(LevelManager.OnLevelFinishLoading.GetInvocationList(), handler => handler.Target is PathfindingGridUpdater);

        PowerupSpawn station = Object.FindObjectOfType<PowerupSpawn>();
        RunUntil(() => station.HasPowerupActive && Vector3.Distance(bot.transform.position, station.transform.position) < 1.5f);
        Raise(station.GetComponentInChildren<Powerup>().gameObject, "OnTriggerEnter", bot.GetComponent<Collider>());
        Assert.False(station.HasPowerupActive);
        TankShooting shooting = bot.GetComponent<TankShooting>();
        RunUntil(() => !(shooting.CurrentBarrelWeapon.Weapon is WC_Main && shooting.CurrentAddonWeapon.Weapon == null));

        // Armed, it goes for the player (14 units away) and keeps about its weapon's range.
        Transform player = Tank(Players.PLAYER1).transform;
        RunUntil(() => Vector3.Distance(bot.transform.position, player.position) < 8);
    }

    [Fact]
    public void ABotSteersItsControlledMissileAtThePlayerAlsoAfterItDies()
    {
        TankBehaviour bot = AddBot();
        RunUntil(() => bot.gameObject.activeSelf);
        bot.GetComponent<TankShooting>().SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/ControlledMissile"));
        SC_ControlledMissileBehaviour missile = null;
        RunUntil(() => (missile = System.Array.Find(Object.FindObjectsOfType<SC_ControlledMissileBehaviour>(), m => m.gameObject.activeSelf)) != null);

        Transform player = Tank(Players.PLAYER1).transform;
        float Apart() => Vector3.Distance(Vector3.Scale(missile.transform.position, new Vector3(1, 0, 1)), player.position);
        RunUntil(() => Apart() < 1);
        Kill(Players.PLAYER2);
        Vector3 flying = missile.transform.position;
        EngineLoop.RunFrames(30);
        Assert.NotEqual(flying, missile.transform.position);
        RunUntil(() => Apart() < 1);
    }

    [Fact]
    public void SeekerDronesChaseATankInReachEachByItsStrategies()
    {
        GameObject chaser = Object.Instantiate(Scenes.SeekerDronePrefab, new Vector3(-2, 0, -4), Quaternion.identity);
        GameObject follower = Object.Instantiate(Scenes.SeekerDronePrefab, new Vector3(-6, 0, 4), Quaternion.identity);
        Set(follower.GetComponent<SeekerDrone>(), "movement", Scenes.CopyPosition);
        Set(follower.GetComponent<SeekerDrone>(), "targeting", Scenes.SpecificTarget);
        GameObject idle = Object.Instantiate(Scenes.SeekerDronePrefab, new Vector3(10, 0, -4), Quaternion.identity);
        Vector3 tank = Tank(Players.PLAYER1).transform.position;

        // They wake after three seconds; the tank is in reach of the first two only.
        EngineLoop.RunFrames(170);
        Assert.Equal(new Vector3(-2, 0, -4), chaser.transform.position);
        EngineLoop.RunFrames(120);
        Assert.True(Vector3.Distance(chaser.transform.position, tank) < 0.5f);
        Assert.True(Vector3.Distance(follower.transform.position, tank) < 0.5f);
        Assert.Equal(new Vector3(10, 0, -4), idle.transform.position);
    }

    [Fact]
    public void ThePhysicsMirrorKeepsADummyWhereEachTankDrives()
    {
        Press(1, RewiredInputStrings.lobbyJoin);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveHorizontal, 1f);
        EngineLoop.RunFrames(30);
        Rigidbody[] Dummies() => System.Array.FindAll(Object.FindObjectsOfType<Rigidbody>(), body => body.name == "Tank Dummy(Clone)");

        Assert.Equal(2, Dummies().Length);
        foreach (Players player in new[] { Players.PLAYER1, Players.PLAYER2 })
        {
            Assert.Contains(Dummies(), dummy => Vector3.Distance(dummy.position, Tank(player).transform.position) < 0.1f);
        }
        Assert.NotEqual(-6f, Tank(Players.PLAYER1).transform.position.x, 1);

        ReInput.players.GetPlayer(1).Press(RewiredInputStrings.lobbyLeave);
        EngineLoop.RunFrames(80);
        Assert.True(Vector3.Distance(Assert.Single(Dummies()).position, Tank(Players.PLAYER1).transform.position) < 0.1f);
    }
}
