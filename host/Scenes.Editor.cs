/*
 * Sets up the level editor in two stages. The first stage registers assets by path: the shared
 * level bounds, each theme's level entities and their palette entries, plus one folder of saved
 * levels per theme. The second stage registers a builder under the scene name. When the scene
 * loads, the builder makes the two cameras and the editor UI, fills the LevelEditorUI fields by
 * name, and wires each panel's buttons to the editor's methods. Every lookup the builder and the
 * editor make by path relies on the registrations from the first stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The level editor scene: the editor UI with its panels and templates, the editor and game
/// cameras, and the project's editor assets (palette entries, level bounds, the theme folders of
/// the level entities and of the saved levels).
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// The name the builder is registered under; the host's first argument can name it to start in
    /// the editor.
    /// </summary>
    public const string LevelEditorScene = "LevelEditor";

    // The folder the editor saves levels into: the Resources text folder, as Assets/Resources was.
    public static readonly string CustomLevelsFolder = Path.Combine(AppContext.BaseDirectory, "Resources", "EditorLevels", "Custom") + "/";

    private static void RegisterLevelEditor()
    {
        // The level's bounds hold the floor the editor moves held objects over (groundMask: Ground); a click on it picks nothing.
        GameObject bounds = EngineLoop.CreatePrefab("LevelBounds");
        // The floor box is centred at y -0.5 and is 1 high, so its top face lies at y 0. Its
        // footprint runs from -30 to 30 on x and z.
        GameObject ground = Obj("Floor", bounds.transform);
        ground.layer = LayerMask.NameToLayer("Ground");
        BoxCollider floor = Add<BoxCollider>(ground);
        floor.center = new Vector3(0, -0.5f, 0);
        floor.size = new Vector3(60, 1, 60);
        foreach (Theme theme in Enum.GetValues(typeof(Theme)))
        {
            // The two lobby themes get no bounds, no saved-level folder and no palette entries.
            if (theme == Theme.MAINLOBBY || theme == Theme.WINLOBBY)
            {
                continue;
            }
            Resources.Register("StreamingAssets/" + theme + "/LevelBounds/LevelBounds", bounds);
            // Nothing happens if the folder exists already, so registering twice is harmless.
            Directory.CreateDirectory(CustomLevelsFolder + theme);
            // The theme's level entities, named by its StoredAssetPaths file, in the theme folder the editor loads.
            foreach (string path in JsonConvert.DeserializeObject<List<string>>(Resources.Load<TextAsset>("StoredAssetPaths/" + theme + "Assets").text))
            {
                // Example: "Assets/Resources/LevelEntities/Crusher.prefab" loses everything up to
                // and including "/Resources/" (11 characters), giving
                // "LevelEntities/Crusher.prefab". Splitting at the dot then gives
                // "LevelEntities/Crusher".
                string resourcePath = path.Substring(path.IndexOf("/Resources/") + 11).Split('.')[0];
                GameObject entity = Resources.Load<GameObject>(resourcePath);
                Resources.Register("StreamingAssets/" + theme + "/" + entity.name, entity);
                // Each listed prefab needs a LevelEntity; without one this line throws.
                ObjectType type = entity.GetComponent<LevelEntity>().Type;
                if (type == ObjectType.HAZARD)
                {
                    PaletteEntry(theme + "/Hazards", entity, HeldObjectSettings.Transform, HeldObjectSettings.Hazard);
                }
                else if (type != ObjectType.POWERUP && type != ObjectType.SPAWNPOINT)
                {
                    // Powerups and spawn points get no themed entry. Powerups get the single
                    // Common entry below, and spawn points are placed through
                    // spawnLocationSettings.
                    PaletteEntry(theme + (type == ObjectType.STATIC_BLOCKER ? "/Blockers" : "/Props"), entity, HeldObjectSettings.Transform);
                }
            }
        }
        PaletteEntry("Common", Resources.Load<GameObject>("LevelEntities/PowerupSpawn"), HeldObjectSettings.Transform, HeldObjectSettings.Powerup);
        SceneManager.RegisterScene(LevelEditorScene, BuildLevelEditor);
    }

    /// <summary>
    /// Creates a LevelEditorObject asset at
    /// "ScriptableObjects/LevelEditor/&lt;folder&gt;/&lt;prefab name&gt;", with a cost of 1 and the
    /// given settings panels. The sprite carries the prefab's name, which lets the host's click
    /// command find the palette button by that name.
    /// </summary>
    private static void PaletteEntry(string folder, GameObject prefab, params HeldObjectSettings[] settings)
    {
        Asset<LevelEditorObject>("ScriptableObjects/LevelEditor/" + folder + "/" + prefab.name, "prefab", prefab, "image", new Sprite { name = prefab.name }, "cost", 1,
            "objectsettings", new List<HeldObjectSettings>(settings));
    }

    /// <summary>
    /// Runs each time the LevelEditor scene loads, so every object it makes is new for that scene.
    /// </summary>
    private static void BuildLevelEditor()
    {
        GameObject editorCamera = Obj("LevelEditorCamera");
        // The tag makes Camera.main return the editor camera.
        editorCamera.tag = "MainCamera";
        // High above the arena, looking straight down on it.
        editorCamera.transform.position = new Vector3(0, 40, 0);
        editorCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
        Add<Camera>(editorCamera);
        Add<LevelEditorCamera>(editorCamera, "speed", 0.1f, "scrollSpeed", 1f);
        GameObject gameCamera = Obj("cameraholder");
        Add<Camera>(Obj("Game Camera", gameCamera.transform));

        GameObject ui = Obj("LevelEditorUI");
        // The EventSystem is what the host's click command needs as EventSystem.current; without
        // it every click reports nothing to click.
        Add<GraphicRaycaster>(ui);
        Add<EventSystem>(ui);
        GameObject welcome = Obj("Welcome", ui.transform);
        GameObject themes = Obj("Theme Select", ui.transform);
        GameObject objectList = Obj("Object List", ui.transform);
        GameObject toolTip = Obj("Tooltip", ui.transform);
        GameObject newLevel = Obj("New Level", ui.transform);
        GameObject saveLevel = Obj("Save Level", ui.transform);
        GameObject loadLevel = Obj("Load Level", ui.transform);
        GameObject testLevel = Obj("Test Level", ui.transform);
        GameObject settings = Obj("Object Settings", ui.transform);
        GameObject transformPanel = Obj("Transform", settings.transform);
        Obj("Close Hint", settings.transform);
        GameObject powerupPanel = Obj("Powerup", settings.transform);
        GameObject hazardPanel = Obj("Hazard", settings.transform);
        // In each hazard row, the Label text sits next to the Value field. The host's editor view
        // prints that label in front of the field's text.
        GameObject hazardRow = EngineLoop.CreatePrefab("Hazard Setting");
        Add<Text>(Obj("Label", hazardRow.transform));
        Add<InputField>(Obj("Value", hazardRow.transform));

        // The palette's and the load list's entries are buttons whose clicks reach their own label.
        GameObject categoryTemplate = EngineLoop.CreatePrefab("Category");
        Add<CategoryLabel>(categoryTemplate, "label", Add<Text>(categoryTemplate));
        GameObject prefabTemplate = EngineLoop.CreatePrefab("Prefab");
        PrefabLabel prefabLabel = Add<PrefabLabel>(prefabTemplate, "image", Add<Image>(prefabTemplate), "cost", Add<Text>(Obj("Cost", prefabTemplate.transform)));
        // Each copy made from the template calls SpawnSelectedObject on its own PrefabLabel.
        Add<Button>(prefabTemplate).onClick.AddPersistentListener(prefabLabel.SpawnSelectedObject);
        GameObject levelTemplate = EngineLoop.CreatePrefab("Level");
        Add<Text>(Obj("Name", levelTemplate.transform));
        Add<Button>(levelTemplate).onClick.AddPersistentListener(Add<CustomLevelLabel>(levelTemplate).Clicked);

        // groundMask has only the Ground layer's bit set, so it matches the floor built in
        // RegisterLevelEditor. spawnLocationSettings gives spawn points the Spawnpoint panel.
        LevelEditorUI editor = Add<LevelEditorUI>(ui, "saveLevelPath", CustomLevelsFolder, "groundMask", (LayerMask)(1 << LayerMask.NameToLayer("Ground")),
            "spawnLocationSettings", new List<HeldObjectSettings> { HeldObjectSettings.Spawnpoint },
            "welcomeMessageUI", welcome, "themeSelectUI", themes,
            "prefabParent", Obj("Prefabs", objectList.transform).transform, "objectListUI", objectList,
            "toolTipUI", toolTip, "holdingRemovableObjectUI", Obj("Holding Removable", ui.transform),
            "holdingNonRemovableObjectUI", Obj("Holding Non-Removable", ui.transform), "newLevelUI", newLevel,
            "saveLevelUI", saveLevel, "loadLevelUI", loadLevel, "testLevelUI", testLevel,
            "objectSettingsUI", settings, "levelParent", Obj("Levels", loadLevel.transform).transform,
            "categoryTemplate", categoryTemplate, "prefabTemplate", prefabTemplate, "levelTemplate", levelTemplate,
            "spawnLocations", Resources.Load<GameObject>("LevelEntities/SpawnLocations"),
            "transformSettings", Add<LevelEditor_TransformSettings>(transformPanel, "positionSetting", Texts(transformPanel, 3),
                "rotationSetting", Texts(transformPanel, 3), "scaleSetting", Texts(transformPanel, 3),
                "grayOutRotation", Obj("Rotation Locked", transformPanel.transform), "grayOutScale", Obj("Scale Locked", transformPanel.transform)),
            "powerupSettings", Add<LevelEditor_PowerupSettings>(powerupPanel, "powerupType", Add<Dropdown>(Obj("Type", powerupPanel.transform)),
                "randomize", Add<Toggle>(Obj("Random", powerupPanel.transform)), "respawnTime", Add<InputField>(Obj("Respawn", powerupPanel.transform))),
            "hazardSettings", Add<LevelEditor_HazardSettings>(hazardPanel, "settingsParent", Obj("Rows", hazardPanel.transform).transform,
                "intTemplate", hazardRow));

        // The buttons of each panel, named after what they do.
        EditorButton("Start", welcome, editor.SelectTheme);
        foreach (Theme theme in Enum.GetValues(typeof(Theme)))
        {
            if (theme != Theme.MAINLOBBY && theme != Theme.WINLOBBY)
            {
                // A foreach variable is new on each pass, so every theme button enters edit state
                // with its own theme's name.
                EditorButton(theme.ToString(), themes, () => editor.EnterEditState(theme.ToString()));
            }
        }
        EditorButton("New", toolTip, editor.NewButton);
        EditorButton("Save", toolTip, editor.SaveButton);
        EditorButton("Load", toolTip, editor.LoadButton);
        EditorButton("Test", toolTip, editor.TestButton);
        // Confirming a new level goes back to theme selection, just as Start does.
        EditorButton("Confirm New", newLevel, editor.SelectTheme);
        EditorButton("Close New", newLevel, () => editor.CloseWindow(newLevel));
        GameObject nameField = Obj("Level Name", saveLevel.transform);
        InputField name = Add<InputField>(nameField);
        // SaveLevel receives this Text component, so the saved name is whatever the field's text
        // component shows.
        name.textComponent = Add<Text>(Obj("Text", nameField.transform));
        // The name as the field's text component shows it.
        EditorButton("Confirm Save", saveLevel, () => editor.SaveLevel(name.textComponent));
        EditorButton("Close Save", saveLevel, () => editor.CloseWindow(saveLevel));
        EditorButton("Close Load", loadLevel, () => editor.CloseWindow(loadLevel));
        EditorButton("Exit Test", testLevel, editor.ExitTestMode);

        Activate(editorCamera, gameCamera, ui);
    }

    /// <summary>
    /// The button object takes the given name, and the host's "click NAME" command finds it by that
    /// name.
    /// </summary>
    private static void EditorButton(string name, GameObject panel, UnityAction action)
    {
        Add<Button>(Obj(name, panel.transform)).onClick.AddListener(action);
    }

    /// <summary>
    /// Creates count Text objects, all named "Value", under the panel. Called three times on the
    /// Transform panel, it leaves nine Value children there in order: position, then rotation, then
    /// scale.
    /// </summary>
    private static Text[] Texts(GameObject panel, int count)
    {
        Text[] texts = new Text[count];
        for (int i = 0; i < count; i++)
        {
            texts[i] = Add<Text>(Obj("Value", panel.transform));
        }
        return texts;
    }
}
