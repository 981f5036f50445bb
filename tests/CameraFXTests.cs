/*
 * Drives the game's camera rig, camera effects, lobby colour menu and lobby props through whole
 * frames and checks what they leave on transforms, materials and components. Each test starts from
 * a booted game whose main camera is a child of a rig carrying the camera strategy manager, so the
 * camera's local position length is its distance from the rig. Players join by a simulated button
 * press followed by frames for the tank to appear. Time passes only through EngineLoop frame runs,
 * so every assertion reads the state left after a fixed count of frames.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CameraFXTests : GameTest
{
    /// <summary>
    /// The main camera's parent; every framing check measures against this transform's position.
    /// </summary>
    private readonly Transform rig;
    private readonly CameraStrategyManager cameras;

    public CameraFXTests()
    {
        Boot();
        rig = Camera.main.transform.parent;
        // The strategy manager sits on the rig itself, so the switch calls below act on the same
        // object whose position is checked.
        cameras = rig.GetComponent<CameraStrategyManager>();
    }

    private static void Join(int player)
    {
        // Runs thirty frames after the join press so that later checks see the joined tank.
        Press(player, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
    }

    // A press and release with a frame after it, so the next press is a new one.
    private static void Tap(int player, string action)
    {
        Press(player, action);
        EngineLoop.RunFrame();
    }

    private static Transform Tank(Players player)
    {
        return Scenes.TankList.GetTank(player).Tank.transform;
    }

    private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
    {
        // The message prints both vectors, since a failed distance alone would not show which axis
        // is off.
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, was {actual}");
    }

    [Fact]
    public void TheCameraFramesEveryLiveTankAndBacksOffAsTheySpread()
    {
        Join(0);
        Join(1);
        // The 120 frames let the rig settle at its new place before positions are compared.
        EngineLoop.RunFrames(120);

        // Lobby spawns (-6,0,-4) and (-2,0,-4): the rig sits between them, the camera 40 + 4 * 0.6 back along its tilt.
        AssertNear(new Vector3(-4, 0, -4), rig.position);
        Assert.Equal(42.4f, Camera.main.transform.localPosition.magnitude, 1);
        // Stepping 42.4 along the camera's forward from its world position lands on the rig, so
        // the camera looks straight at the rig's centre.
        AssertNear(rig.position, Camera.main.transform.position + Camera.main.transform.forward * 42.4f, 0.1f);

        // With the second tank moved to x 14, the midpoint of -6 and 14 is 4, and the spread of 20
        // gives 40 + 20 * 0.6 = 52.
        Tank(Players.PLAYER2).position = new Vector3(14, 0, -4);
        EngineLoop.RunFrames(120);
        AssertNear(new Vector3(4, 0, -4), rig.position);
        Assert.Equal(52f, Camera.main.transform.localPosition.magnitude, 1);

        // A tank that leaves is no longer framed.
        ReInput.players.GetPlayer(1).Press(RewiredInputStrings.lobbyLeave);
        // Two hundred frames let the leave finish; the lone tank at x -6 puts the rig on it, and
        // with no spread the distance drops back to the base 40.
        EngineLoop.RunFrames(200);
        Assert.Equal(1, Scenes.TankList.count);
        AssertNear(new Vector3(-6, 0, -4), rig.position);
        Assert.Equal(40f, Camera.main.transform.localPosition.magnitude, 1);
    }

    [Fact]
    public void TheSingleTargetCameraFollowsOneTankCyclesZoomsAndStopsAtItsBounds()
    {
        Join(0);
        Join(1);
        CameraStrategy_SingleTarget single = rig.GetComponent<CameraStrategy_SingleTarget>();
        // The ignore-bounds style makes the rig follow the current target wherever it is, starting
        // with player one.
        cameras.SwitchToSingleIgnoreBoundsTargetStyle();
        EngineLoop.RunFrames(120);
        AssertNear(Tank(Players.PLAYER1).position, rig.position);

        // Stepping to the next target moves the rig onto player two.
        single.NextTarget(false);
        EngineLoop.RunFrames(120);
        AssertNear(Tank(Players.PLAYER2).position, rig.position);

        // The lock button twice hands the triggers to the camera (tank input locked); the barrel trigger zooms out to 200.
        Tap(0, RewiredInputStrings.debugActionBottom1);
        Assert.False(LocalPlayerInput.inputLock);
        Tap(0, RewiredInputStrings.debugActionBottom1);
        Assert.True(LocalPlayerInput.inputLock);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankShootBarrel, 1f);
        EngineLoop.RunFrames(120);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankShootBarrel, 0f);
        EngineLoop.RunFrames(60);
        // The zoom is still 200 after the trigger is released and sixty frames pass, so it holds
        // its value instead of springing back.
        Assert.Equal(200f, Camera.main.transform.localPosition.magnitude, 1);

        // With bounds, a view wider than the bounds holds the rig at their middle, far from the target.
        Tank(Players.PLAYER2).position = new Vector3(100, 0, 0);
        cameras.SwitchToSingleTargetStyleWithBounds();
        EngineLoop.RunFrames(120);
        AssertNear(Vector3.zero, rig.position);

        cameras.SwitchToMultiplieTargetStyle();
        // Going back to framing every tank hands the triggers back, clearing the input lock.
        Assert.False(LocalPlayerInput.inputLock);
    }

    [Fact]
    public void TheFreeCameraFliesOrbitsATankAndStepsItsFieldOfView()
    {
        Join(0);
        cameras.SwitchToFreeCam();
        Camera camera = Camera.main;
        // Holding the d-pad up for 120 frames leaves the field of view at 55; three separate taps
        // down then bring it to 60.
        Press(0, RewiredInputStrings.debugDPadUp);
        EngineLoop.RunFrames(120);
        Assert.Equal(55f, camera.fieldOfView, 1);
        for (int i = 0; i < 3; i++)
        {
            Tap(0, RewiredInputStrings.debugDPadDown);
        }
        EngineLoop.RunFrames(120);
        Assert.Equal(60f, camera.fieldOfView, 1);

        // Moving forward for one second flies the pivot moveSpeed (10) ahead.
        Tap(0, RewiredInputStrings.debugActionBottom1);
        Tap(0, RewiredInputStrings.debugActionBottom1);
        Vector3 start = rig.position;
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveVertical, 1f);
        EngineLoop.RunFrames(60);
        ReInput.players.GetPlayer(0).SetAxis(RewiredInputStrings.tankMoveVertical, 0f);
        EngineLoop.RunFrame();
        AssertNear(start + new Vector3(0, 0, 10), rig.position, 0.3f);

        // Targeted, the pivot goes to the tank on the ground and the camera orbits it 55 degrees up at 50.
        cameras.SwitchToTargetedFreeCam();
        EngineLoop.RunFrames(120);
        AssertNear(Tank(Players.PLAYER1).position, rig.position);
        // The offset is 50 * sin 55° ≈ 40.96 up and 50 * cos 55° ≈ 28.68 back along -z.
        AssertNear(new Vector3(0, 40.96f, -28.68f), camera.transform.localPosition);
    }

    [Fact]
    public void DamageShakesTheCameraAndTheShakeDiesOut()
    {
        Join(0);
        EngineLoop.RunFrames(60);
        ScreenShaker shaker = rig.GetComponent<ScreenShaker>();
        Vector3 rest = Camera.main.transform.localPosition;
        // Before any hit the shaker adds no offset.
        Assert.Equal(Vector3.zero, shaker.FinalPositionalShake);

        Scenes.TankList.GetTank(Players.PLAYER1).Tank.Damage(new Damage(1, Players.NONE, 0, Damage.DamageType.HITPOINT, Vector3.zero));
        // Three frames after one point of damage the shake is non-zero and the camera has left its
        // rest place by more than 0.01.
        EngineLoop.RunFrames(3);
        Assert.NotEqual(Vector3.zero, shaker.FinalPositionalShake);
        Assert.True(Vector3.Distance(rest, Camera.main.transform.localPosition) > 0.01f);

        // After 90 more frames the shake has decayed to exactly zero and the camera is back at
        // rest.
        EngineLoop.RunFrames(90);
        Assert.Equal(Vector3.zero, shaker.FinalPositionalShake);
        AssertNear(rest, Camera.main.transform.localPosition, 0.01f);
    }

    [Fact]
    public void WithScreenShakeSetToZeroAHitDoesNotShakeTheCamera()
    {
        // Set before the join, so the whole run happens with the setting at zero.
        Scenes.Settings.screenShake.Variable = 0;
        Join(0);
        EngineLoop.RunFrames(60);
        Vector3 rest = Camera.main.transform.localPosition;

        Scenes.TankList.GetTank(Players.PLAYER1).Tank.Damage(new Damage(1, Players.NONE, 0, Damage.DamageType.HITPOINT, Vector3.zero));
        EngineLoop.RunFrames(3);
        Assert.Equal(Vector3.zero, rig.GetComponent<ScreenShaker>().FinalPositionalShake);
        // The tighter 0.001 tolerance checks that the camera did not move at all.
        AssertNear(rest, Camera.main.transform.localPosition, 0.001f);
    }

    [Fact]
    public void ASuperWeaponSwapsThePostProcessingUntilItEndsAndZTogglesAmbientOcclusion()
    {
        PostProcessVolume volume = Camera.main.GetComponent<PostProcessVolume>();
        SuperWeaponPPPEffect effect = Camera.main.GetComponent<SuperWeaponPPPEffect>();
        // A one-second hyper beam effect; after one frame the volume shows its profile.
        SuperWeaponPPPEffect.InitializeEffect(SuperWeaponPPPEffect.EffectType.HyperBeam, null, 1f);
        EngineLoop.RunFrame();
        PostProcessProfile hyperBeam = Get<PostProcessProfile>(effect, "hyperBeamPostProcessing");
        Assert.Same(hyperBeam, volume.profile);

        // A shorter effect than the time left is ignored; the profile returns to the default when the time is up.
        SuperWeaponPPPEffect.InitializeEffect(SuperWeaponPPPEffect.EffectType.IonCannon, null, 0.5f);
        EngineLoop.RunFrames(30);
        Assert.Same(hyperBeam, volume.profile);
        // The first frame plus 30 and 35 more make 66 frames, past the one second of 60 frames the
        // free camera test also relies on, so the default profile returns.
        EngineLoop.RunFrames(35);
        Assert.Same(Scenes.DefaultProfile, volume.profile);

        // After a frame with Z held, ambient occlusion in the default profile reads off.
        Input.SetKey(KeyCode.Z, true);
        EngineLoop.RunFrame();
        Assert.False(Scenes.DefaultProfile.GetSetting<AmbientOcclusion>().enabled.value);
    }

    [Fact]
    public void TheSplatMapIsWiredToItsPlaneAndKPlusFTogglesFading()
    {
        DrawToTexture painter = UnityEngine.Object.FindObjectOfType<DrawToTexture>();
        EngineLoop.RunFrame();
        // After one frame the painter's splat map is the main texture of the plane's material.
        Assert.Same(painter.splatMap, Get<Material>(painter, "planeMaterial").GetTexture("_MainTex"));

        Input.SetKey(KeyCode.K, true);
        Input.SetKey(KeyCode.F, true);
        // K and F held in the same frame leave fading over time switched off.
        EngineLoop.RunFrame();
        Assert.False(Get<bool>(painter, "fadeOverTime"));
    }

    [Fact]
    public void LobbyColourButtonsStepToTheNextFreeColourAndRecolourTheTank()
    {
        // A stored colour that names no palette: player one gets the default.
        PlayerPrefs_TankSettings.StoreTankColor("teal");
        Join(0);
        TankPropertiesContent first = Scenes.TankList.GetTank(Players.PLAYER1);
        Assert.Equal("red", first.ColorKey);

        // Palettes sort by hue, then saturation: rose, red, orange, yellow, green, blue.
        Press(0, RewiredInputStrings.lobbyChangeColorRight);
        Assert.Equal("orange", first.ColorKey);
        // Index 2 in the sorted list is orange, the palette one step right of red.
        ColorPalette orange = ColorMenu.colorPalettes[2];
        Assert.Equal("orange", orange.Key);
        Assert.Same(orange.Texture, first.PlayerMaterial.GetTexture("_MainTex"));
        Assert.Equal(orange.EnergyColor, first.PlayerMaterial.GetColor("_EnergyColor"));
        ParticleSystem effect = Tank(Players.PLAYER1).Find("Color Change Particle").GetComponent<ParticleSystem>();
        // The colour change plays the tank's particle effect in the new energy colour and stores
        // the choice for the next session.
        Assert.True(effect.isPlaying);
        Assert.Equal(orange.EnergyColor, effect.main.startColor.color);
        Assert.Equal("orange", PlayerPrefs_TankSettings.GetStoredTankColor());
        // The effect paints the splat map under the tank in its colour: the splat map's draw material gets the tint
        // and the brush's place on the ground's splat plane (60 units square about the origin).
        EngineLoop.RunFrame();
        // The draw material's set values, keyed by shader property id.
        Dictionary<int, object> brush = Get<Dictionary<int, object>>(Get<Material>(UnityEngine.Object.FindObjectOfType<DrawToTexture>(), "drawMaterialStatic"), "values");
        Assert.Equal((Vector4)orange.EnergyColor, brush[Shader.PropertyToID("_BrushTint")]);
        Vector3 spot = Tank(Players.PLAYER1).position;
        // Ground x and z map from -30..30 to 0..1: a tank at x -6 gives (-6 + 30) / 60 = 0.4.
        AssertNear(new Vector3((spot.x + 30f) / 60f, (spot.z + 30f) / 60f, 0f), (Vector4)brush[Shader.PropertyToID("_BrushPos")], 0.001f);

        // Left steps back past red to rose, then wraps round past the second player's blue to green.
        Join(1);
        Assert.Equal("blue", Scenes.TankList.GetTank(Players.PLAYER2).ColorKey);
        Tap(0, RewiredInputStrings.lobbyChangeColorLeft);
        Tap(0, RewiredInputStrings.lobbyChangeColorLeft);
        Assert.Equal("rose", first.ColorKey);
        Tap(0, RewiredInputStrings.lobbyChangeColorLeft);
        Assert.Equal("green", first.ColorKey);
        // Only the tank whose colour changed plays its effect.
        Assert.False(Tank(Players.PLAYER2).Find("Color Change Particle").GetComponent<ParticleSystem>().isPlaying);

        // A reloaded lobby's colour menu starts from the six palettes, each free.
        SceneManager.LoadScene("Lobby Intro");
        EngineLoop.RunFrames(10);
        // Ten frames after the lobby loads again, the list holds six palettes and red is free
        // again although tanks took colours before; teal, which names no palette, is never
        // available.
        Assert.Equal(6, ColorMenu.colorPalettes.Count);
        Assert.True(ColorMenu.Instance.ColorAvailable("red"));
        Assert.False(ColorMenu.Instance.ColorAvailable("teal"));
    }

    [Fact]
    public void AJoinerWhoseColourIsTakenGetsTheNearestFreeOneOnceTheDefaultsAreTaken()
    {
        for (int i = 0; i < 4; i++)
        {
            Join(i);
        }
        // With four players in, red is taken and the next free colour returned is orange; rose,
        // still free, comes back unchanged.
        Assert.Equal("orange", ColorMenu.Instance.CheckAvailableOrFindNext("red"));
        Assert.Equal("rose", ColorMenu.Instance.CheckAvailableOrFindNext("rose"));
    }

    [Fact]
    public void ALevelCombinesItsSceneryPerMaterialAndGivesPropsTheirMaterials()
    {
        // Each child of the combine manager holds one combined mesh, and their vertex counts are
        // compared in child order.
        StartMatch();
        Transform combined = UnityEngine.Object.FindObjectOfType<CombineMeshManager>().transform;
        List<int> vertices = new List<int>();
        foreach (Transform child in combined)
        {
            vertices.Add(child.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }
        Assert.Equal(new List<int> { 40000, 30008 }, vertices);

        Transform scenery = GameObject.Find("Scenery(Clone)").transform;
        // The ground's own renderer is off, yet it still carries its property block with an x
        // offset of 0.5.
        Assert.False(scenery.Find("Ground").GetComponent<MeshRenderer>().enabled);
        Dictionary<string, float> ground = Get<Dictionary<string, float>>(Get<MaterialPropertyBlock>(scenery.Find("Ground").GetComponent<MeshRenderer>(), "properties"), "floats");
        Assert.Equal(0.5f, ground["_OffsetX"]);
        float variant = Get<Dictionary<string, float>>(Get<MaterialPropertyBlock>(scenery.Find("Rocks").GetComponent<MeshRenderer>(), "properties"), "floats")["_Variant"];
        // The rocks get a variant value within 0 to 1023.
        Assert.InRange(variant, 0, 1023);
        Material crate = scenery.Find("Crates/Crate A").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.NotNull(crate);
        // Both crates share one material instance.
        Assert.Same(crate, scenery.Find("Crates/Crate B").GetComponent<MeshRenderer>().sharedMaterial);
        Assert.NotNull(scenery.Find("Barrel").GetComponent<MeshRenderer>().sharedMaterial);
    }

    [Fact]
    public void TheFaderShowsWhileBoltStartsAndStaysDuringAHostMigration()
    {
        Animator fader = UnityEngine.Object.FindObjectOfType<FaderController>().GetComponent<Animator>();
        Dictionary<string, object> parameters = Get<Dictionary<string, object>>(fader, "parameters");
        List<(InitBolt.BoltState, object)> seen = new List<(InitBolt.BoltState, object)>();
        // Each state change records the fader's Active parameter at that moment, pairing states
        // with whether the fader showed.
        InitBolt.OnBoltStateChanged += state => seen.Add((state, parameters["Active"]));
        Join(0);
        Assert.Equal((InitBolt.BoltState.StartingSinglePlayer, true), seen[0]);
        // The last recorded change is to running single player, by then with the fader hidden.
        Assert.Equal((InitBolt.BoltState.RunningSinglePlayer, false), seen[^1]);

        HostOnce();
        Network_HostMigration.OnHostMigrationStart();
        // During a host migration, a request to hide the fader leaves it shown; only the game
        // resuming hides it.
        UnityEngine.Object.FindObjectOfType<FaderController>().ToggleFader(false);
        Assert.Equal(true, parameters["Active"]);
        GameManager.OnGameResuming();
        Assert.Equal(false, parameters["Active"]);
    }

    [Fact]
    public void LobbyUIAnimatorsBounceCycleAndFade()
    {
        Text dots = GameObject.Find("Searching Dots").GetComponent<Text>();
        Transform sign = GameObject.Find("Join Sign").transform;
        Transform speaker = GameObject.Find("Speaker").transform;
        SpriteRenderer spotlight = GameObject.Find("Spotlight").GetComponent<SpriteRenderer>();
        List<string> texts = new List<string>();
        // Each tracker starts on the side that lets Min or Max move: smallest at 2, largest and
        // tallest at 1.
        float smallest = 2f;
        float largest = 1f;
        float tallest = 1f;
        for (int frame = 0; frame < 180; frame++)
        {
            EngineLoop.RunFrame();
            if (!texts.Contains(dots.text))
            {
                texts.Add(dots.text);
            }
            smallest = Mathf.Min(smallest, sign.localScale.x);
            largest = Mathf.Max(largest, sign.localScale.x);
            tallest = Mathf.Max(tallest, speaker.localScale.y);
        }

        // The dots texts are listed in the order each first appeared over the 180 frames.
        Assert.Equal(new List<string> { ".", ". .", ". . ." }, texts);
        Assert.InRange(largest, 1.15f, 1.2f);
        // The sign's scale never drops below 1 and peaks between 1.15 and 1.2.
        Assert.Equal(1f, smallest);
        Assert.InRange(tallest, 1.25f, 1.3f);
        Assert.InRange(spotlight.color.a, 1f, 1.02f);
    }

    [Fact]
    public void TheWarningSignShowsWhileATrainIsOnTheCrossingAlsoAfterBeingReenabled()
    {
        GameObject crossing = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("LevelEntities/TrainCrossing"));
        GameObject sign = crossing.transform.Find("Warning Sign").gameObject;
        CanvasGroup group = sign.GetComponent<CanvasGroup>();
        // A train car, moved along the rails by its transform on a kinematic body.
        GameObject train = new GameObject("Train Car") { tag = TagsAndLayersUtil.train };
        train.AddComponent<BoxCollider>();
        // Kinematic, the body skips the physics move each step, so only the TrainAt placements
        // move it.
        train.AddComponent<Rigidbody>().isKinematic = true;
        void TrainAt(float z) => train.transform.position = new Vector3(0, 0, z);
        TrainAt(-20);
        EngineLoop.RunFrame();
        Assert.Equal(0f, group.alpha);
        // Off the crossing the sign is fully transparent and sits at 5% of the screen width along
        // x.
        Assert.Equal(Screen.width * 0.05f, sign.transform.position.x);

        TrainAt(0);
        EngineLoop.RunFrames(40);
        // Forty frames with the train on the crossing grow the sign to full scale while its alpha
        // is still below 1.
        Assert.Equal(1f, sign.transform.localScale.x, 2);
        Assert.True(group.alpha < 1f);

        TrainAt(20);
        EngineLoop.RunFrames(240);
        // After the train leaves, 240 frames shrink the sign back to zero scale.
        Assert.Equal(0f, sign.transform.localScale.x, 2);

        // Turning the sign off and on again checks that it still responds to the next train.
        sign.SetActive(false);
        sign.SetActive(true);
        TrainAt(0);
        EngineLoop.RunFrames(40);
        Assert.Equal(1f, sign.transform.localScale.x, 2);
    }

    [Fact]
    public void LobbyPropsTurnDriftAndAreRandomized()
    {
        Transform fan = GameObject.Find("Fan").transform;
        Transform gear = GameObject.Find("Gear").transform;
        Transform cloud = GameObject.Find("Cloud").transform;
        Vector3 cloudStart = cloud.position;
        Quaternion fanStart = fan.rotation;
        Quaternion gearStart = gear.rotation;
        EngineLoop.RunFrames(30);

        // Half a second: the fan (0.5 turns a second) and the gear (30 rpm) have turned 90 degrees, the cloud drifted 1.
        Assert.Equal(90f, Quaternion.Angle(fanStart, fan.rotation), 1);
        Assert.Equal(90f, Quaternion.Angle(gearStart, gear.rotation), 1);
        AssertNear(cloudStart + Vector3.right, cloud.position);
        Vector3 rock = GameObject.Find("Rock").transform.localScale;
        // The rock's scale is randomized per axis, within 0.8 to 1.2 across and 0.8 to 1.5 in
        // height.
        Assert.InRange(rock.x, 0.8f, 1.2f);
        Assert.InRange(rock.y, 0.8f, 1.5f);
    }
}
