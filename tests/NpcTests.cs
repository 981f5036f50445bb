/*
 * Boots the game, joins player one in the lobby, then places props, creatures, drones and bots and
 * runs the engine loop frame by frame, asserting on what the scene holds afterwards. The helpers
 * place prefabs, move player one's tank body to a fixed lane, set its throttle axis, and poll a
 * condition under a frame limit. The shared static state is the Lane position and the tank list
 * the scene keeps. Order matters: a prop is placed, with a frame run, before its events are hooked
 * or it is triggered, and the throttle is set back to zero so later frames stop driving.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// The bots, the level props, the Krokogator and the seeker drone, from the host's prefabs.
public class NpcTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh boot with
    /// player one joined; the 30 frames let the join take effect before any test looks up player
    /// one's tank.
    /// </summary>
    public NpcTests()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
    }

    /// <summary>
    /// Looked up anew on every call, so callers get whatever tank the list holds for that player at
    /// that moment rather than a cached one.
    /// </summary>
    private static TankBehaviour Tank(Players player) => Scenes.TankList.GetTank(player).Tank;

    /// <summary>
    /// Instantiated with no rotation, then one frame is run so the prop's start-up code has run
    /// before the test reads its components or hooks its events.
    /// </summary>
    private static GameObject Place(GameObject prefab, Vector3 position)
    {
        GameObject prop = Object.Instantiate(prefab, position, Quaternion.identity);
        EngineLoop.RunFrame();
        return prop;
    }

    // Player one's tank moved (its body) to a lane clear of the lobby's pads, from where its stick
    // drives it ahead along z.
    private static readonly Vector3 Lane = new Vector3(10, 0, -8);

    /// <summary>
    /// Sets the rigidbody's position rather than the transform's, runs a frame so physics applies
    /// the move, and returns the tank looked up again; props placed at Lane plus (0, 0, 3) then sit
    /// at (10, 0, -5), three units ahead.
    /// </summary>
    private static TankBehaviour ToLane()
    {
        Tank(Players.PLAYER1).GetComponent<Rigidbody>().position = Lane;
        EngineLoop.RunFrame();
        return Tank(Players.PLAYER1);
    }

    /// <summary>
    /// Sets player zero's vertical move axis; the tests set it back to 0 after driving so later
    /// frames leave the tank still.
    /// </summary>
    private static void Throttle(float value)
    {
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveVertical, value);
    }

    [Fact]
    public void ATankDrivingThroughInteractablesPressesAButtonPulsesABumperAndBreaksACrate()
    {
        TankBehaviour tank = ToLane();
        // The button, bumper and crate sit at +3, +7 and +11 on z, four units apart, so the tank
        // driving ahead meets them in that order.
        GameObject button = Place(Scenes.PushButtonPrefab, Lane + new Vector3(0, 0, 3));
        int pressed = 0, released = 0;
        ICV_Button icv = button.GetComponent<ICV_Button>();
        Get<UnityEvent>(icv, "OnButtonPressed").AddListener(() => pressed++);
        Get<UnityEvent>(icv, "OnButtonReleased").AddListener(() => released++);
        GameObject bumper = Place(Scenes.PinballBumperPrefab, Lane + new Vector3(0, 0, 7));
        Transform ball = bumper.transform.Find("Bumper");
        Material glow = bumper.transform.Find("Bumper/Bumper Rim").GetComponent<MeshRenderer>().material;
        GameObject crate = Place(Scenes.DestructiblePrefab, Lane + new Vector3(0, 0, 11));
        GameObject breaker = null;
        crate.GetComponent<IC_Destructible>().OnDestructed += other => breaker = other;

        // Both start at 1, the values the bumper settles back to; taking the maximum every frame
        // catches the pulse's peak, which is gone by the end of the run.
        float widest = 1f, brightest = 1f;
        Throttle(1f);
        for (int frame = 0; frame < 150; frame++)
        {
            EngineLoop.RunFrame();
            widest = Mathf.Max(widest, ball.localScale.x);
            brightest = Mathf.Max(brightest, glow.GetFloat("_EmissiveMultiplier"));
        }
        Throttle(0f);
        EngineLoop.RunFrames(30);

        // The button went down under the tank and up behind it; the bumper pulsed and settled.
        Assert.True(pressed > 0);
        Assert.Equal(pressed, released);
        // The peaks are compared exactly: the ball's scale reaches 2 and the rim's emissive
        // multiplier reaches 4.
        Assert.Equal((2f, 4f), (widest, brightest));
        Assert.Equal(Vector3.one, ball.localScale);
        Assert.Equal(1f, glow.GetFloat("_EmissiveMultiplier"));
        // The crate broke where it stood.
        Assert.Same(tank.gameObject, breaker);
        Assert.False(crate.transform.Find("Visual").gameObject.activeSelf);
        Assert.False(crate.GetComponent<Collider>().enabled);
        GameObject debris = GameObject.Find("Debris(Clone)");
        Assert.True(debris.activeSelf);
        // The debris stands at the crate's place, (10, 0, 3), not where the tank ended up.
        Assert.Equal(Lane + new Vector3(0, 0, 11), debris.transform.position);

        // A copy told of a break (a client's copy of a spawned hazard) breaks without a hit.
        GameObject other = Place(Scenes.DestructiblePrefab, new Vector3(-10, 0, 3));
        // Breaks the copy with no tank or shot involved, so only the break itself turns off the
        // visual and collider.
        other.GetComponent<IC_Destructible>().ForceDestroy();
        Assert.False(other.transform.Find("Visual").gameObject.activeSelf);
        Assert.False(other.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void ASlipperyBlockSlidesFromATankThatDrivesIntoIt()
    {
        TankBehaviour tank = ToLane();
        GameObject block = Place(Scenes.SlipperyBlockPrefab, Lane + new Vector3(0, 0, 3));
        Rigidbody body = block.GetComponent<Rigidbody>();
        // Drag is 5 at rest; triggering drops it to 0.3 so a push keeps the block sliding.
        Assert.Equal(5f, body.drag);
        block.GetComponent<Triggerable>().Trigger(true);
        Assert.Equal(0.3f, body.drag);

        Throttle(1f);
        // Stops at the first frame the block moves; the throttle is cut there, so the motion
        // asserted later comes from the block's own momentum.
        RunUntil(() => body.velocity != Vector3.zero);
        Throttle(0f);
        EngineLoop.RunFrames(60);
        Assert.True(body.velocity.z > 0);
        Assert.True(block.transform.position.z > tank.transform.position.z + 2);
    }

    [Fact]
    public void ATreeATankDrivesIntoStunsItFallsAwayAndShakesTheCameraWhereItLands()
    {
        TankBehaviour tank = ToLane();
        GameObject tree = Place(Scenes.FallingTreePrefab, Lane + new Vector3(0, 0, 3));
        Transform top = tree.transform.Find("Top");

        Throttle(1f);
        // The break effect is spawned under the tree as a child, and waiting for it to play marks
        // the tank reaching the tree; RunUntil fails the test if that takes more than 900 frames.
        RunUntil(() => tree.transform.Find("Tree Break(Clone)").GetComponent<ParticleSystem>().isPlaying);
        Throttle(0f);
        Assert.InRange(tank.StunMultiplier, 0.6f, 0.62f);

        ParticleSystem landing = tree.transform.Find("Tree Landing(Clone)").GetComponent<ParticleSystem>();
        RunUntil(() => landing.isPlaying);
        // The top landed beyond z -3 (Lane z plus 5) and below a height of 1, away from the tank.
        Assert.True(top.position.z > Lane.z + 5 && top.position.y < 1);
        Assert.False(top.GetComponent<MeshRenderer>().enabled);
        Assert.False(top.GetComponent<Collider>().enabled);
        // One more frame lets the screen shaker pick up the landing before its shake is read.
        EngineLoop.RunFrame();
        Assert.NotEqual(Vector3.zero, Camera.main.transform.parent.GetComponent<ScreenShaker>().FinalPositionalShake);
    }

    [Fact]
    public void ASkullFallingOnATankShattersIntoShardsThatPuffDustOnTheGroundOnly()
    {
        // Spawned four units straight above player one's tank so it falls onto it.
        GameObject skull = Place(Scenes.SkullPrefab, Tank(Players.PLAYER1).transform.position + new Vector3(0, 4, 0));
        // Unity's overloaded equality makes a destroyed object compare equal to null, so this
        // waits until the skull has been destroyed.
        RunUntil(() => skull == null);
        Collider shard = GameObject.Find("Skull Shards(Clone)").GetComponentInChildren<Collider>();
        // Searches the scene again on every call, so each assertion sees the puffs playing at that
        // moment.
        System.Func<ParticleSystem[]> dust = () => System.Array.FindAll(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Dust(Clone)" && p.isPlaying);

        // Shattered on the tank, the shards fall through it without a puff.
        EngineLoop.RunFrames(3);
        Assert.InRange(shard.transform.position.y, 0.5f, 2f);
        Assert.True(shard.enabled);
        Assert.Empty(dust());

        // Waits for exactly three puffs, then checks the shard's collider is off and that each
        // puff is at ground height.
        RunUntil(() => dust().Length == 3);
        Assert.False(shard.enabled);
        Assert.All(dust(), puff => Assert.InRange(puff.transform.position.y, 0f, 0.5f));
    }

    [Fact]
    public void ADamageZoneHitsATankStandingInItWhileItDealsDamage()
    {
        TankBehaviour tank = Tank(Players.PLAYER1);
        GameObject zone = Place(Scenes.DamageZonePrefab, Lane);
        var damages = new System.Collections.Generic.List<Damage>();
        tank.OnDamageTaken += damages.Add;

        // Damage is switched off before the tank enters, so ten frames standing in the zone must
        // produce no hit.
        zone.GetComponent<IC_Damage>().DealDamage = false;
        tank.GetComponent<Rigidbody>().position = zone.transform.position;
        EngineLoop.RunFrames(10);
        Assert.Empty(damages);

        zone.GetComponent<IC_Damage>().DealDamage = true;
        // Two frames after switching damage on, exactly one hit has arrived, with no attacker, the
        // hazard's weapon ID and 5 hit points.
        EngineLoop.RunFrames(2);
        Damage damage = Assert.Single(damages);
        Assert.Equal((Players.NONE, Hazard.weaponID, 5f), (damage.Attacker, damage.WeaponID, damage.HitPoints));
    }

    [Fact]
    public void AKrokogatorEggLandsAndHatchesACreatureThatWakesAndChasesTheNearestTankInSight()
    {
        Press(1, RewiredInputStrings.lobbyJoin);
        TankShooting shooting = ToLane().GetComponent<TankShooting>();
        shooting.SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/Krokogator"));
        TankBehaviour victim = Tank(Players.PLAYER2);
        // The second tank is placed six units ahead on the lane, nearer to the creature's landing
        // spot than the shooter.
        victim.GetComponent<Rigidbody>().position = Lane + new Vector3(0, 0, 6);
        EngineLoop.RunFrames(60);
        shooting.FireAddonWeapon();
        EngineLoop.RunFrame();

        // The egg fired spawns its creature out of sight and places it where its sweep meets the ground.
        KrokogatorBehaviour krokogator = Object.FindObjectOfType<KrokogatorBehaviour>();
        // Right after firing, the creature sits at (200, 0, 200) with the shooter as owner, before
        // the egg lands.
        Assert.Equal((Players.PLAYER1, 24, new Vector3(200, 0, 200)), (krokogator.owner, krokogator.ShotInfo.weaponID, krokogator.transform.position));
        KrokogatorEggShot egg = Object.FindObjectOfType<KrokogatorEggShot>();
        RunUntil(() => !egg.gameObject.activeSelf);
        Vector3 landed = krokogator.transform.position;
        // Landed on the lane's x at height 0.3, with z between -6 and -4, ahead of the shooter at
        // -8.
        Assert.Equal((Lane.x, 0.3f), (landed.x, landed.y));
        Assert.InRange(landed.z, Lane.z + 2, Lane.z + 4);
        Assert.Equal(KrokogatorBehaviour.KrokogatorState.IDLE, krokogator.GetKrokogatorState());

        // It wakes and goes for the second tank, nearer than its shooter.
        EngineLoop.RunFrames(90);
        // For 90 frames after landing the creature has not moved from its spot.
        Assert.Equal(landed, krokogator.transform.position);
        RunUntil(() => krokogator.GetKrokogatorState() == KrokogatorBehaviour.KrokogatorState.CHASING);
        // It runs up against the tank's body and stops there.
        RunUntil(() => Vector3.Distance(krokogator.transform.position, victim.transform.position) < 1.5f);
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
        // One frame so the copy's start-up code runs with the two server behaviours already
        // disabled.
        EngineLoop.RunFrame();

        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.CHASING);
        dummy.TargetDirection = Vector3.right;
        EngineLoop.RunFrames(3);
        // While chasing, the body is shaken off its rest position; after switching to searching it
        // is back at zero.
        Assert.NotEqual(Vector3.zero, body.localPosition);
        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.SEARCHING);
        EngineLoop.RunFrames(3);
        Assert.Equal(Vector3.zero, body.localPosition);

        Transform hull = Tank(Players.PLAYER1).TankHull;
        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.BITING_TARGET);
        // The bite offset of (0, 0, -1) puts the biting dummy at the hull plus (0, 0.3, -1.3), as
        // the next assertion checks.
        dummy.SetBiteTarget((int)Players.PLAYER1, new Vector3(0, 0, -1));
        EngineLoop.RunFrame();
        Transform biting = krokogator.transform.Find("Biting Dummy");
        Assert.False(body.gameObject.activeSelf);
        Assert.True(biting.gameObject.activeSelf);
        Assert.Equal(hull.position + new Vector3(0, 0.3f, -1.3f), biting.position);

        // No frame is run here, so setting the state swaps the body and the biting dummy back at
        // once.
        dummy.SetKrokogatorState((int)KrokogatorBehaviour.KrokogatorState.RECOVER_FROM_BITE);
        Assert.True(body.gameObject.activeSelf);
        Assert.False(biting.gameObject.activeSelf);
    }

    // Runs frames until the condition holds (bots draw from a generator the game seeds from the clock).
    private static void RunUntil(System.Func<bool> condition)
    {
        // Checks the condition before each frame, for at most 900 frames; the final assertion
        // evaluates it again, so callers whose conditions assign the found object keep it, and a
        // condition never met fails the test.
        for (int frame = 0; frame < 900 && !condition(); frame++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(condition());
    }

    [Fact]
    public void ABotFromTheHostMenuAimsAndFiresAtThePlayer()
    {
        // The bot joins as player two, read from the tank list as the only NPC tank.
        TankBehaviour bot = AddBot();
        Assert.IsType<NPCTank_Input>(bot.GetComponent<TankInput>().InputStrategy);
        Assert.Equal(new[] { Players.PLAYER2 }, Scenes.TankList.NPCTanks);

        SC_Main shell = null;
        // The assignment inside the condition leaves the first active shell owned by the bot in
        // the local once RunUntil returns.
        RunUntil(() => (shell = System.Array.Find(Object.FindObjectsOfType<SC_Main>(), s => s.Owner == Players.PLAYER2 && s.gameObject.activeSelf)) != null);
        // The shell's line passes the player within a tank's width.
        Vector3 line = shell.GetComponent<Rigidbody>().velocity.normalized;
        // Crossing the unit direction with the vector from shell to player gives the player's
        // distance from the shell's line; under 1.5 means it passes within a tank's width.
        Assert.True(Vector3.Cross(line, Tank(Players.PLAYER1).transform.position - shell.transform.position).magnitude < 1.5f);
    }

    [Fact]
    public void ABotInAMatchCollectsThePowerupThenChasesThePlayer()
    {
        TankBehaviour bot = AddBot();
        // Ready with the bot counted: the level loads and its grid is rescanned.
        Press(0, RewiredInputStrings.lobbyReadyUp);
        // 300 frames let the level load before the game state is checked.
        EngineLoop.RunFrames(300);
        Assert.Equal(GameState.PLAYING, GameManager.gameState);
        Assert.Contains(LevelManager.OnLevelFinishLoading.GetInvocationList(), handler => handler.Target is PathfindingGridUpdater);

        PowerupSpawn station = Object.FindObjectOfType<PowerupSpawn>();
        // The bot first reaches the powerup station while it holds a powerup, then the powerup
        // goes, then the bot's weapons differ from the default main barrel with no addon.
        RunUntil(() => station.HasPowerupActive && Vector3.Distance(bot.transform.position, station.transform.position) < 1.5f);
        RunUntil(() => !station.HasPowerupActive);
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
        // Waits for the bot to be active before giving it the missile weapon.
        RunUntil(() => bot.gameObject.activeSelf);
        bot.GetComponent<TankShooting>().SetWeapon(Resources.Load<WeaponInstallation>(AssetPathsUtil.weaponInstallations + "/ControlledMissile"));
        SC_ControlledMissileBehaviour missile = null;
        // The assignment captures the first active missile in the local.
        RunUntil(() => (missile = System.Array.Find(Object.FindObjectsOfType<SC_ControlledMissileBehaviour>(), m => m.gameObject.activeSelf)) != null);

        // The bot dies with its missile in flight; the missile flies on into the player.
        var damages = new System.Collections.Generic.List<Damage>();
        Tank(Players.PLAYER1).OnDamageTaken += damages.Add;
        Kill(Players.PLAYER2);
        // The missile's position is taken right after the bot's death, and after ten frames it
        // must differ.
        Vector3 flying = missile.transform.position;
        EngineLoop.RunFrames(10);
        Assert.NotEqual(flying, missile.transform.position);
        // Shells the bot fired before may land first; the missile's hit is the bot's too.
        RunUntil(() => damages.Exists(damage => damage.WeaponID == 2));
        Assert.Equal(Players.PLAYER2, damages.Find(damage => damage.WeaponID == 2).Attacker);
    }

    [Fact]
    public void SeekerDronesChaseATankInReachAndInSightEachByItsStrategies()
    {
        TankBehaviour tank = ToLane();
        // A local function placing each drone at Lane plus its offset with no rotation.
        GameObject Drone(Vector3 offset) => Object.Instantiate(Scenes.SeekerDronePrefab, Lane + offset, Quaternion.identity);
        GameObject chaser = Drone(new Vector3(4, 0, 0));
        GameObject follower = Drone(new Vector3(0, 0, 8));
        // The follower's movement and targeting are swapped for the scene's copy-position and
        // specific-target strategies before it wakes.
        Set(follower.GetComponent<SeekerDrone>(), "movement", Scenes.CopyPosition);
        Set(follower.GetComponent<SeekerDrone>(), "targeting", Scenes.SpecificTarget);
        GameObject far = Drone(new Vector3(0, 0, -12));
        GameObject blocked = Drone(new Vector3(-4, 0, 0));
        GameObject wall = new GameObject("Wall") { layer = 12 };
        wall.AddComponent<BoxCollider>().size = new Vector3(1, 2, 4);
        // The wall stands at x 8, between the blocked drone at x 6 and the tank at x 10.
        wall.transform.position = Lane + new Vector3(-2, 0, 0);

        // They wake after three seconds; the tank is in reach and in sight of the first two only,
        // which come up to it.
        EngineLoop.RunFrames(170);
        // At 170 frames the chaser is still where it was placed.
        Assert.Equal(Lane + new Vector3(4, 0, 0), chaser.transform.position);
        RunUntil(() => Vector3.Distance(chaser.transform.position, tank.transform.position) < 1.6f
            && Vector3.Distance(follower.transform.position, tank.transform.position) < 1.6f);
        // The far drone and the one behind the wall never moved.
        Assert.Equal(Lane + new Vector3(0, 0, -12), far.transform.position);
        Assert.Equal(Lane + new Vector3(-4, 0, 0), blocked.transform.position);
    }

    [Fact]
    public void ThePhysicsMirrorKeepsADummyWhereEachTankDrives()
    {
        Press(1, RewiredInputStrings.lobbyJoin);
        // Player one's horizontal axis is held at 1 for the rest of the test, so its tank keeps
        // moving sideways.
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveHorizontal, 1f);
        EngineLoop.RunFrames(30);
        // Finds the mirror's dummies by their clone name, searching again on every call.
        Rigidbody[] Dummies() => System.Array.FindAll(Object.FindObjectsOfType<Rigidbody>(), body => body.name == "Tank Dummy(Clone)");

        Assert.Equal(2, Dummies().Length);
        foreach (Players player in new[] { Players.PLAYER1, Players.PLAYER2 })
        {
            Assert.Contains(Dummies(), dummy => Vector3.Distance(dummy.position, Tank(player).transform.position) < 0.1f);
        }
        // Player one's x no longer equals -6 at one decimal, so the dummy check covers a tank that
        // has moved.
        Assert.NotEqual(-6f, Tank(Players.PLAYER1).transform.position.x, 1);

        ReInput.players.GetPlayer(1).Press(RewiredInputStrings.lobbyLeave);
        EngineLoop.RunFrames(80);
        // After player two leaves, a single dummy remains, on player one's tank.
        Assert.True(Vector3.Distance(Assert.Single(Dummies()).position, Tank(Players.PLAYER1).transform.position) < 0.1f);
    }
}
