/*
 * Builds the camera and effects side of the game from code. CreateCameraFXAssets paints the colour
 * palettes, sets up the shared post-processing profile and registers the scenery and
 * train-crossing prefabs in Resources. BuildCameraFX then fits the camera rig, camera, managers
 * and UI with the strategies, shake, post-processing, splat map, fader, mesh combiner and lobby
 * props. AddTankFX gives one tank its colour-change and damage-shake effects. BuildCameraFX reads
 * DefaultProfile, which only CreateCameraFXAssets sets, so the assets must be created first;
 * otherwise the camera's volume and effects get a null profile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The camera and effects part: the camera rig with its strategies and shake, post-processing, the
/// splat map, tank colours and their effects, scenery, the loading fader and the lobby's small
/// animated props.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// One profile instance that the camera's volume, SuperWeaponPPPEffect's default and
    /// ToggleAmbientOcclusion all share, so a setting switched through one of them changes what the
    /// volume renders.
    /// </summary>
    public static PostProcessProfile DefaultProfile;

    // Palette colours (texture, rim, silhouette, energy, text); rose sorts beside red by saturation.
    private static void CreateCameraFXAssets()
    {
        // Each colour is paired by index with palettes[i], so palettes needs at least four entries
        // or the loop throws.
        Color[] colors = { new Color(0.8f, 0.1f, 0.1f), new Color(0.1f, 0.3f, 0.9f), new Color(0.1f, 0.8f, 0.2f), new Color(0.9f, 0.8f, 0.1f) };
        for (int i = 0; i < colors.Length; i++)
        {
            Paint(palettes[i], colors[i]);
        }
        // Rose and orange are not in palettes; they are made as new assets under the palette path,
        // with their name and key set to the same word.
        Paint(Asset<ColorPalette>(AssetPathsUtil.colorPallettes + "rose", "paletteName", "rose", "paletteKey", "rose"), new Color(1f, 0.6f, 0.6f));
        Paint(Asset<ColorPalette>(AssetPathsUtil.colorPallettes + "orange", "paletteName", "orange", "paletteKey", "orange"), new Color(1f, 0.5f, 0.1f));

        // The game camera's profile, which the options' ambient occlusion and bloom switch.
        DefaultProfile = Profile();
        // Profile() already adds ambient occlusion, so only this default profile holds both
        // ambient occlusion and bloom.
        DefaultProfile.AddSettings<Bloom>();

        // Scenery every level holds: static meshes combined per material, props with random materials.
        GameObject scenery = EngineLoop.CreatePrefab("Scenery");
        Add<LevelEntity>(scenery, "objectID", "Scenery", "type", ObjectType.DEFAULT);
        Ground(scenery.transform);
        Add<MaterialPropertyOverride>(SceneryMesh("Ground", scenery.transform, 40000), "offsetX", 0.5f, "offsetY", 0.25f);
        // The same rock material goes to both Rocks and Boulder.
        Material rock = new Material((Shader)null);
        Add<RandomMaterialVariant>(SceneryMesh("Rocks", scenery.transform, 30000, rock));
        Add<RandomMaterialVariant>(SceneryMesh("Boulder", scenery.transform, 8, rock));
        // The crate manager and the barrel's changer get this same list instance, so both choose
        // from the same two materials.
        List<Material> woods = new List<Material> { new Material((Shader)null), new Material((Shader)null) };
        GameObject crates = Obj("Crates", scenery.transform);
        Add<MeshRenderer>(Obj("Crate A", crates.transform));
        Add<MeshRenderer>(Obj("Crate B", crates.transform));
        Add<MaterialChangerManager>(crates, "materials", woods);
        GameObject barrel = Obj("Barrel", scenery.transform);
        Add<MeshRenderer>(barrel);
        Add<MaterialChanger>(barrel, "materials", woods);
        Resources.Register("StreamingAssets/Common/Scenery", scenery);

        // A railway crossing, a level entity of the traffic theme, with the warning sign that follows its train.
        GameObject crossing = EngineLoop.CreatePrefab("TrainCrossing");
        Add<LevelEntity>(crossing, "objectID", "TrainCrossing", "type", ObjectType.DEFAULT);
        // Its trigger zone over the rails, on a kinematic body, so the vehicles passing through it are seen.
        BoxCollider zone = Add<BoxCollider>(crossing);
        zone.isTrigger = true;
        zone.size = new Vector3(2, 2, 8);
        Add<Rigidbody>(crossing).isKinematic = true;
        GameObject sign = Obj("Warning Sign", crossing.transform);
        Add<RectTransform>(sign);
        Add<CanvasGroup>(sign);
        // The train is an empty child transform, and the TrainCrossing is added here, inside the
        // argument list. The blink curve goes from 1 to 0 at 0.5 and back to 1.
        Add<UIWarningSign>(sign, "train", Obj("Train", crossing.transform).transform, "trainCrossing", Add<TrainCrossing>(crossing),
            "OnOffCurve", curve.Variable, "blinkAlpha", true, "alphaBlinkCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0), new Keyframe(1, 1)));
        Resources.Register("LevelEntities/TrainCrossing", crossing);
    }

    private static void Paint(ColorPalette palette, Color color)
    {
        // Every palette gets its own blank 4x4 texture, with the one colour used for all four
        // colour fields.
        Set(palette, "paletteTexture", new Texture2D(4, 4, TextureFormat.RGBA32, false), "rimColor", color, "silhouetteColor", color,
            "energyColor", color, "textColor", color);
    }

    /// <summary>
    /// The vertex count only sizes the mesh's array, so Ground's 40000 vertices all sit at the
    /// origin. When no material is passed, each call makes its own material.
    /// </summary>
    private static GameObject SceneryMesh(string name, Transform parent, int vertices, Material material = null)
    {
        GameObject part = Obj(name, parent);
        MeshFilter filter = Add<MeshFilter>(part);
        filter.sharedMesh = new Mesh { vertices = new Vector3[vertices] };
        MeshRenderer renderer = Add<MeshRenderer>(part);
        renderer.sharedMaterial = material ?? new Material((Shader)null);
        // The combiner behaviour gets this part's filter and renderer.
        Add<CombineMeshBehaviour>(part, "mesh", filter, "material", renderer);
        return part;
    }

    // The tank's colour-change effect with its splat on the ground, and the camera shake on its damage.
    private static void AddTankFX(GameObject tank)
    {
        GameObject particle = Obj("Color Change Particle", tank.transform);
        Add<ColorChangeListener>(particle);
        Add<ColorChanger>(particle);
        // The splat brush is a blank 64x64 texture held in a new SplatTextureVariable.
        Add<SplatTexturePainter>(particle, "splatTexture", Asset<SplatTextureVariable>(null, "brushTexture", new Texture2D(64, 64, TextureFormat.RGBA32, false)));
        Add<TankColorChangeEffect>(tank, "colorChangeParticle", Add<ParticleSystem>(particle), "colorChangeSnd", "event:/Tank/ColorChange");
        Add<ActorDamageCameraShake>(tank);
    }

    private static void BuildCameraFX(GameObject cameraRig, GameObject camera, GameObject managers, GameObject ui)
    {
        Add<ScreenShaker>(cameraRig, "screenShake", Settings.screenShake);
        // All three strategies sit on the rig itself. Only the single-target strategy gets a
        // CameraBounds.
        Add<CameraStrategyManager>(cameraRig, "strategyMultipleTargets", Add<CameraStrategy_MultipleTargets>(cameraRig),
            "strategySingleTarget", Add<CameraStrategy_SingleTarget>(cameraRig, "cameraBounds", Add<CameraBounds>(cameraRig)),
            "strategyFreeCam", Add<CameraStrategy_FreeCam>(cameraRig), "tankList", TankList, "myCamera", camera.GetComponent<Camera>());

        Add<PostProcessVolume>(camera).profile = DefaultProfile;
        // The ion cannon, hyper beam and lerp profiles are three separate fresh profiles, each
        // with ambient occlusion only. The default is the shared profile.
        Add<SuperWeaponPPPEffect>(camera, "defaultPostProcessing", DefaultProfile, "ionCannonPostProcessing", Profile(),
            "hyperBeamPostProcessing", Profile(), "lerpProfile", Profile());
        Add<ToggleAmbientOcclusion>(camera).ppp = DefaultProfile;

        GameObject splatmap = Obj("Splatmap");
        // The splat map is a 1024x1024 ARGB32 custom render texture.
        Add<DrawToTexture>(splatmap, "planeMaterial", new Material((Shader)null)).splatMap = new CustomRenderTexture(1024, 1024, RenderTextureFormat.ARGB32);
        Add<SplatmapController>(splatmap);

        Add<Network_ColorMenu>(managers, "tankList", TankList);

        GameObject fader = Obj("Fader", ui.transform);
        Add<FaderController>(fader, "fader", Add<Animator>(fader));

        GameObject combiner = Obj("CombineMeshManager");
        Add<MeshFilter>(combiner);
        Add<MeshRenderer>(combiner);
        Add<CombineMeshManager>(combiner);

        // The lobby's animated bits: a bouncing join sign, searching dots, a speaker on the music's beat,
        // fading sprites, a fan, a gear, drifting clouds and randomized rocks.
        GameObject props = Obj("Lobby Props");
        GameObject joinSign = Obj("Join Sign", ui.transform);
        Add<RectTransform>(joinSign);
        Add<BounceUI>(joinSign, "bounceScale", Asset<AnimationCurveVariable>(null, "variable",
            new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0.2f), new Keyframe(1, 0))), "bounceSound", "");
        Add<SearchingDots>(Add<Text>(Obj("Searching Dots", ui.transform)).gameObject);
        Add<Metronome>(props, "audioClipData", Asset<AudioClipData>(null, "bpm", 120));
        Add<BounceBeat>(Obj("Speaker", props.transform), "animCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1.3f)), "y", true);
        Add<BounceWalk>(Obj("Walker", props.transform));
        Add<FadeInSpriteRenderer>(Add<SpriteRenderer>(Obj("Spotlight", props.transform)).gameObject);
        Add<SpriteAlphaModifier>(Add<SpriteRenderer>(Obj("Glow", props.transform)).gameObject);
        Add<RotateForever>(Obj("Fan", props.transform), "rotationsPerSecond", 0.5f);
        Add<RotationAroundAxis>(Obj("Gear", props.transform), "rpm", 30f, "local", true);
        Add<MoveForever>(Obj("Cloud", props.transform), "speed", 2f, "directionNormal", Vector3.right);
        GameObject rock = Obj("Rock", props.transform);
        Add<TransformRandomizer>(rock, "enableRandomization", true);
        Add<RandomRotationOnEnable>(rock);

        // Only these three roots are passed to Activate; the fader, join sign and dots hang under
        // ui.
        Activate(splatmap, combiner, props);
    }

    private static PostProcessProfile Profile()
    {
        // Each call returns a new, separate profile holding ambient occlusion and nothing else.
        PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        profile.AddSettings<AmbientOcclusion>();
        return profile;
    }
}
