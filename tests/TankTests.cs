/*
 * Drives one or two local tanks in the booted lobby. Pad axes and button presses feed Rewired
 * players, and the tests read back position, turret direction, tank state, health, effects and the
 * control icon after set frame counts. JoinOne boots, joins one player and waits 30 frames before
 * returning player one's tank, the start most tests share. Private fields are read by name through
 * Get, and Rewired controllers are plugged, connected and unplugged directly to set which device
 * the game sees in use.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A local tank and its input as the host runs them: driving, aiming, honking, damage, respawns,
// control schemes and controllers.
public class TankTests : LoopTest
{
    /// <summary>
    /// Axis input tagged with this joystick map is read as pad input, which keeps
    /// InstantBarrelRotation off, as asserted below.
    /// </summary>
    private static readonly JoystickMap Pad = new JoystickMap { hardwareGuid = new Guid("19002688-7406-4f4a-8340-8d25335406c8") };

    private static TankBehaviour JoinOne()
    {
        Boot();
        Join(1);
        EngineLoop.RunFrames(30);
        return Tank(Players.PLAYER1);
    }

    [Fact]
    public void APadDrivesTheTankAndAimsItsTurret()
    {
        TankBehaviour tank = JoinOne();
        Vector3 start = tank.transform.position;
        Player player = ReInput.players.GetPlayer(0);
        // Backwards, away from the lobby's mode pads ahead.
        player.SetAxis(RewiredInputStrings.tankMoveVertical, -1, Pad);
        player.SetAxis(RewiredInputStrings.tankAimHorizontal, 1, Pad);
        EngineLoop.RunFrames(60);

        Assert.True(tank.transform.position.z < start.z - 0.5f);
        // Straight backwards: z drops by more than 0.5 while x stays the same to three decimals,
        // and the visual parent follows the body.
        Assert.Equal(start.x, tank.transform.position.x, 3);
        Assert.Equal(tank.transform.position, tank.TankVisualParent.position);
        Assert.Equal(TankBehaviour.TankState.MOVING, tank.CurrentTankState);
        // Aiming right turns the turret until its dot product with +x is above 0.99.
        Assert.True(Vector3.Dot(tank.TankTurret.forward, Vector3.right) > 0.99f);
        Assert.False(tank.InstantBarrelRotation);

        player.SetAxis(RewiredInputStrings.tankMoveVertical, 0);
        // With the stick released, 120 frames are enough for the state to fall back to IDLE.
        EngineLoop.RunFrames(120);
        Assert.Equal(TankBehaviour.TankState.IDLE, tank.CurrentTankState);
    }

    [Fact]
    public void AHonkPlaysOnceItsCooldownHasRun()
    {
        TankBehaviour tank = JoinOne();
        int honks = 0;
        tank.OnHonk += () => honks++;
        Press(0, RewiredInputStrings.tankHonk);
        EngineLoop.RunFrames(3);
        Assert.Equal(1, honks);
        Assert.Equal(TankJumping.BehaviourState.HONK, tank.TankJumping.CurrentBehaviour);
        Assert.True(Get<ParticleSystem>(tank, "honkParticles").isPlaying);

        // The 0.1 s cooldown runs in seconds, not in fixed steps per frame.
        EngineLoop.RunFrames(10);
        // Ten frames after the first honk the cooldown has run, so the first call counts and the
        // second, made at once, is dropped: 2 honks.
        tank.Honk();
        tank.Honk();
        Assert.Equal(2, honks);
        EngineLoop.RunFrames(5);
        // Five frames later the timer is still running; Honk(true) plays anyway, making 3.
        Assert.True(tank.HonkTimer > 0);
        tank.Honk(true);
        Assert.Equal(3, honks);
        EngineLoop.RunFrames(7);
        // Seven more frames let the timer run out, so a pressed honk counts again, making 4.
        Press(0, RewiredInputStrings.tankHonk);
        EngineLoop.RunFrames(3);
        Assert.Equal(4, honks);
    }

    [Fact]
    public void HitsHurtStunAndKillOnceThenAResetRestoresTheTank()
    {
        TankBehaviour tank = JoinOne();
        int deaths = 0, actorDeaths = 0;
        tank.OnTankDeath += t => deaths++;
        tank.OnActorDeath += a => actorDeaths++;
        // Hits from player two at the origin, of type HITPOINT unless another type is given.
        Damage Hit(float points, Damage.DamageType type = Damage.DamageType.HITPOINT) => new Damage(points, Players.PLAYER2, 0, type, Vector3.zero);

        // 5 - 2 = 3 health, and Damage returns false while the tank survives; a second hit while
        // DAMAGED leaves 3, and within nine frames the state is IDLE again.
        Assert.False(tank.Damage(Hit(2)));
        Assert.Equal(3, tank.TankProperties.Health);
        Assert.Equal(TankBehaviour.TankState.DAMAGED, tank.CurrentTankState);
        tank.Damage(Hit(2));
        Assert.Equal(3, tank.TankProperties.Health);
        EngineLoop.RunFrames(9);
        Assert.Equal(TankBehaviour.TankState.IDLE, tank.CurrentTankState);

        // A stun hit halves the stun multiplier, which climbs back above 0.8 within 60 frames.
        tank.Damage(Hit(50, Damage.DamageType.STUN));
        Assert.Equal(0.5f, tank.StunMultiplier);
        EngineLoop.RunFrames(60);
        Assert.True(tank.StunMultiplier > 0.8f);

        // 4 points on 3 health kill: Damage returns true, the tank is disabled, its death
        // explosion is shown and each death event fires exactly once.
        Assert.True(tank.Damage(Hit(4)));
        Assert.Equal(TankBehaviour.TankState.DESTROYED, tank.CurrentTankState);
        Assert.False(tank.gameObject.activeSelf);
        Assert.True(Get<GameObject>(tank, "deathExplosionInstance").activeSelf);
        Assert.Equal((1, 1), (deaths, actorDeaths));

        // FullReset restores 5 health and respawns the tank; 2 frames later it is not yet
        // vulnerable, 20 frames after that it is.
        tank.FullReset();
        Assert.Equal(5, tank.TankProperties.Health);
        Assert.Equal(TankBehaviour.TankState.RESPAWNING, tank.CurrentTankState);
        EngineLoop.RunFrames(2);
        Assert.False(tank.IsVulnerable());
        EngineLoop.RunFrames(20);
        Assert.True(tank.IsVulnerable());
        Assert.True(tank.gameObject.activeSelf);
    }

    [Fact]
    public void KnockBackPushesSlowTurningLagsAndInvincibilityBlocksHits()
    {
        TankBehaviour tank = JoinOne();
        Vector3 start = tank.transform.position;
        // A 0.1 impulse along x carries the tank more than 0.2 units in six frames; clearing
        // AddedForce afterwards keeps the push out of the turning checks.
        tank.AddForce(new Vector3(0.1f, 0, 0), ForceMode.Impulse);
        EngineLoop.RunFrames(6);
        Assert.True(tank.transform.position.x > start.x + 0.2f);
        tank.AddedForce = Vector3.zero;

        Player player = ReInput.players.GetPlayer(0);
        // Aiming down for 30 frames turns the turret away from +x, so the later turn to the right
        // has a distance to cover.
        player.SetAxis(RewiredInputStrings.tankAimVertical, -1, Pad);
        EngineLoop.RunFrames(30);
        tank.SetTurnSpeedMultiplier(0.1f);
        player.SetAxis(RewiredInputStrings.tankAimVertical, 0, Pad);
        player.SetAxis(RewiredInputStrings.tankAimHorizontal, 1, Pad);
        // At a tenth of the turn speed, ten frames leave the dot with +x below 0.5; at full speed,
        // 30 frames bring it above 0.99.
        EngineLoop.RunFrames(10);
        Assert.True(Vector3.Dot(tank.TankTurret.forward, Vector3.right) < 0.5f);
        tank.SetTurnSpeedMultiplier(1);
        EngineLoop.RunFrames(30);
        Assert.True(Vector3.Dot(tank.TankTurret.forward, Vector3.right) > 0.99f);

        // The hit during invincibility leaves 5 health; within 61 frames the one-second timer has
        // run out, and the same 3-point hit leaves 5 - 3 = 2.
        tank.SetInvincibilityTimer(1);
        tank.Damage(new Damage(3, Players.PLAYER2, 0, Damage.DamageType.HITPOINT, Vector3.zero));
        Assert.Equal(5, tank.TankProperties.Health);
        EngineLoop.RunFrames(61);
        tank.Damage(new Damage(3, Players.PLAYER2, 0, Damage.DamageType.HITPOINT, Vector3.zero));
        Assert.Equal(2, tank.TankProperties.Health);
    }

    [Fact]
    public void TeleportEffectsPlayWhereATankLeavesAndArrives()
    {
        TankBehaviour tank = JoinOne();
        TankTeleportEffectManager effects = tank.GetComponent<TankTeleportEffectManager>();
        ParticleSystem teleportIn = Get<ParticleSystem>(Get<TankTeleportEffectIn>(effects, "teleportIn"), "teleportParticles");
        ParticleSystem teleportOut = Get<ParticleSystem>(Get<TankTeleportEffectOut>(effects, "teleportOut"), "teleportParticles");
        // The out effect plays where the tank stood when it despawned, (2, 0, 2); after a reset,
        // the in effect plays at the lobby spawn (-6, 0, -4) and has stopped 20 frames later.
        tank.transform.position = new Vector3(2, 0, 2);
        tank.Despawn();
        Assert.True(teleportOut.isPlaying);
        Assert.Equal(new Vector3(2, 0, 2), teleportOut.transform.position);

        tank.FullReset();
        EngineLoop.RunFrames(2);
        Assert.True(teleportIn.isPlaying);
        Assert.Equal(new Vector3(-6, 0, -4), teleportIn.transform.position);
        EngineLoop.RunFrames(20);
        Assert.False(teleportIn.isPlaying);
    }

    [Fact]
    public void AMaxHealthChangeFillsAFullTankAndCapsAHurtOne()
    {
        TankBehaviour tank = JoinOne();
        IntVariable maxHealth = Get<IntVariable>(tank, "SO_maxHealth");
        // Raising the limit fills a full tank to 8; after 5 damage it has 3, which a raise to 10
        // leaves as it is and a drop to 2 caps.
        maxHealth.Variable = 8;
        Assert.Equal(8, tank.TankProperties.Health);
        tank.Damage(new Damage(5, Players.PLAYER2, 0, Damage.DamageType.HITPOINT, Vector3.zero));
        maxHealth.Variable = 10;
        Assert.Equal(3, tank.TankProperties.Health);
        maxHealth.Variable = 2;
        Assert.Equal(2, tank.TankProperties.Health);
    }

    [Fact]
    public void TheControlIconFollowsTheLastDeviceAndTheTankAimsByIt()
    {
        TankBehaviour tank = JoinOne();
        Image icon = Find<ControlUIIconChanger>().GetComponent<Image>();
        Player player = ReInput.players.GetPlayer(0);
        // A press after each plug sets the icon to that pad's sprite, and the barrel rotation
        // stays gradual with a pad.
        ReInput.controllers.Plug(player, "XboxOne");
        Press(0, RewiredInputStrings.tankHonk);
        Assert.Equal("Xbox", icon.sprite.name);
        ReInput.controllers.Plug(player, "PS4");
        Press(0, RewiredInputStrings.tankHonk);
        Assert.Equal("PS4", icon.sprite.name);
        Assert.False(tank.InstantBarrelRotation);

        // With the pads unplugged, a button press counts as keyboard: the icon switches and the
        // barrel rotation becomes instant.
        ReInput.controllers.Unplug(player);
        ReInput.controllers.Unplug(player);
        player.Press(RewiredInputStrings.tankShootBarrel);
        EngineLoop.RunFrame();
        Assert.Equal("Keyboard", icon.sprite.name);
        Assert.True(tank.InstantBarrelRotation);
    }

    [Fact]
    public void TheControllerForPlayerOneOptionHandsPadsOutFromPlayerOneOrTwo()
    {
        Boot();
        Controller first = new Controller(0, ControllerType.Joystick, "Pad 1");
        Controller second = new Controller(1, ControllerType.Joystick, "Pad 2");
        ReInput.controllers.Connect(first);
        ReInput.controllers.Connect(second);

        OptionsMenu.OnQuitToLobby = null;
        // Off: player one is excluded from auto-assignment and loses its pads, and the first pad
        // goes to player two. On: player one takes the first pad back, and player two gets the
        // second.
        new OptionsMenu().OnAssignControllerChanged(false);
        Assert.True(ReInput.players.GetPlayer(0).controllers.excludeFromControllerAutoAssignment);
        Assert.Empty(ReInput.players.GetPlayer(0).controllers.Controllers);
        Assert.Equal(first, Assert.Single(ReInput.players.GetPlayer(1).controllers.Controllers));

        new OptionsMenu().OnAssignControllerChanged(true);
        Assert.False(ReInput.players.GetPlayer(0).controllers.excludeFromControllerAutoAssignment);
        Assert.Equal(first, Assert.Single(ReInput.players.GetPlayer(0).controllers.Controllers));
        Assert.Equal(second, Assert.Single(ReInput.players.GetPlayer(1).controllers.Controllers));
    }

    [Fact]
    public void ALeavingTanksInputNoLongerReachesItAndItsSlotIsFreedOnce()
    {
        Boot();
        Join(2);
        TankBehaviour leaving = Tank(Players.PLAYER2);
        ReInput.players.GetPlayer(1).Press(RewiredInputStrings.lobbyLeave);
        // 70 frames of held leave remove the tank, and its properties leave TankPropertiesList as
        // well.
        EngineLoop.RunFrames(70);
        ReInput.players.GetPlayer(1).Release(RewiredInputStrings.lobbyLeave);
        EngineLoop.RunFrame();
        Assert.Equal(1, Scenes.TankList.count);
        Assert.Equal(1, TankPropertiesList.Count);

        // Any button of a player without a tank joins again, with a new tank; the old one hears nothing.
        leaving.InstantBarrelRotation = false;
        Press(1, RewiredInputStrings.tankShootBarrel);
        EngineLoop.RunFrames(5);
        Assert.False(leaving.InstantBarrelRotation);
        Assert.NotSame(leaving, Tank(Players.PLAYER2));
        // Removing the old tank's properties a second time leaves both current tanks in place,
        // because its slot was already freed.
        Scenes.TankList.RemoveTank(leaving.TankProperties);
        Assert.Equal(2, Scenes.TankList.count);
        Assert.Equal(new List<Players> { Players.PLAYER1, Players.PLAYER2 }, Scenes.TankList.LocalPlayers);
    }

    [Fact]
    public void ATankForATakenSlotWaitsAndJoinsAsLocalOnceTheSlotIsFree()
    {
        Boot();
        Join(2);
        TankBehaviour first = Tank(Players.PLAYER2);
        // A networked tank for the taken player-two slot, given local control, waits and does not
        // replace the first tank.
        BoltEntity second = BoltNetwork.Instantiate(BoltPrefabs.Player_Tank, new ProtocolTokens.TankSettings { playerID = (int)Players.PLAYER2, colorKey = "green" });
        second.TakeControl(new ProtocolTokens.TankControlGainedToken { playerType = (int)PlayerType.LOCAL });
        Assert.Same(first, Tank(Players.PLAYER2));
        Assert.Equal(2, Scenes.TankList.count);

        // Once the first tank leaves, the waiting tank takes the slot, so there are still two
        // local players.
        ReInput.players.GetPlayer(1).Press(RewiredInputStrings.lobbyLeave);
        EngineLoop.RunFrames(70);
        Assert.Same(second.GetComponent<TankBehaviour>(), Tank(Players.PLAYER2));
        Assert.Equal(2, Scenes.TankList.count);
        Assert.Equal(new List<Players> { Players.PLAYER1, Players.PLAYER2 }, Scenes.TankList.LocalPlayers);
    }
}
