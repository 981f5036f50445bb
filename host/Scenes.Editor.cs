using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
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
    public const string LevelEditorScene = "LevelEditor";

    // The folder the editor saves levels into: the Resources text folder, as Assets/Resources was.
    public static readonly string CustomLevelsFolder = Path.Combine(AppContext.BaseDirectory, "Resources", "EditorLevels", "Custom") + "/";

    private static void RegisterLevelEditor()
    {
        GameObject bounds = EngineLoop.CreatePrefab("LevelBounds");
        Add<BoxCollider>(bounds);
        foreach (Theme theme in Enum.GetValues(typeof(Theme)))
        {
            if (theme == Theme.MAINLOBBY || theme == Theme.WINLOBBY)
            {
                continue;
            }
            Resources.Register("StreamingAssets/" + theme + "/LevelBounds/LevelBounds", bounds);
            Directory.CreateDirectory(CustomLevelsFolder + theme);
            // The theme's level entities, named by its StoredAssetPaths file, in the theme folder the editor loads.
            foreach (string path in JsonConvert.DeserializeObject<List<string>>(Resources.Load<TextAsset>("StoredAssetPaths/" + theme + "Assets").text))
            {
                string resourcePath = path.Substring(path.IndexOf("/Resources/") + 11).Split('.')[0];
                GameObject entity = Resources.Load<GameObject>(resourcePath);
                Resources.Register("StreamingAssets/" + theme + "/" + entity.name, entity);
                ObjectType type = entity.GetComponent<LevelEntity>().Type;
                if (type == ObjectType.HAZARD)
                {
                    PaletteEntry(theme + "/Hazards", entity, HeldObjectSettings.Transform, HeldObjectSettings.Hazard);
                }
                else if (type != ObjectType.POWERUP && type != ObjectType.SPAWNPOINT)
                {
                    PaletteEntry(theme + (type == ObjectType.STATIC_BLOCKER ? "/Blockers" : "/Props"), entity, HeldObjectSettings.Transform);
                }
            }
        }
        PaletteEntry("Common", Resources.Load<GameObject>("LevelEntities/PowerupSpawn"), HeldObjectSettings.Transform, HeldObjectSettings.Powerup);
        SceneManager.RegisterScene(LevelEditorScene, BuildLevelEditor);
    }

    private static void PaletteEntry(string folder, GameObject prefab, params HeldObjectSettings[] settings)
    {
        Asset<LevelEditorObject>("ScriptableObjects/LevelEditor/" + folder + "/" + prefab.name, "prefab", prefab, "cost", 1,
            "objectsettings", new List<HeldObjectSettings>(settings));
    }

    private static void BuildLevelEditor()
    {
        GameObject editorCamera = Obj("LevelEditorCamera");
        editorCamera.tag = "MainCamera";
        Add<Camera>(editorCamera);
        Add<LevelEditorCamera>(editorCamera, "speed", 0.1f, "scrollSpeed", 1f);
        GameObject gameCamera = Obj("cameraholder");
        Add<Camera>(Obj("Game Camera", gameCamera.transform));

        GameObject ui = Obj("LevelEditorUI");
        Add<GraphicRaycaster>(ui);
        Add<EventSystem>(ui);
        GameObject objectList = Obj("Object List", ui.transform);
        GameObject loadLevel = Obj("Load Level", ui.transform);
        GameObject settings = Obj("Object Settings", ui.transform);
        GameObject transformPanel = Obj("Transform", settings.transform);
        Obj("Close Hint", settings.transform);
        GameObject powerupPanel = Obj("Powerup", settings.transform);
        GameObject hazardPanel = Obj("Hazard", settings.transform);
        GameObject hazardRow = EngineLoop.CreatePrefab("Hazard Setting");
        Add<Text>(Obj("Label", hazardRow.transform));
        Add<InputField>(Obj("Value", hazardRow.transform));

        GameObject categoryTemplate = EngineLoop.CreatePrefab("Category");
        Add<CategoryLabel>(categoryTemplate, "label", Add<Text>(categoryTemplate));
        GameObject prefabTemplate = EngineLoop.CreatePrefab("Prefab");
        Add<PrefabLabel>(prefabTemplate, "image", Add<Image>(prefabTemplate), "cost", Add<Text>(Obj("Cost", prefabTemplate.transform)));
        GameObject levelTemplate = EngineLoop.CreatePrefab("Level");
        Add<Text>(Obj("Name", levelTemplate.transform));
        Add<CustomLevelLabel>(levelTemplate);

        Add<LevelEditorUI>(ui, "saveLevelPath", CustomLevelsFolder, "groundMask", (LayerMask)1,
            "spawnLocationSettings", new List<HeldObjectSettings> { HeldObjectSettings.Spawnpoint },
            "welcomeMessageUI", Obj("Welcome", ui.transform), "themeSelectUI", Obj("Theme Select", ui.transform),
            "prefabParent", Obj("Prefabs", objectList.transform).transform, "objectListUI", objectList,
            "toolTipUI", Obj("Tooltip", ui.transform), "holdingRemovableObjectUI", Obj("Holding Removable", ui.transform),
            "holdingNonRemovableObjectUI", Obj("Holding Non-Removable", ui.transform), "newLevelUI", Obj("New Level", ui.transform),
            "saveLevelUI", Obj("Save Level", ui.transform), "loadLevelUI", loadLevel, "testLevelUI", Obj("Test Level", ui.transform),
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

        Activate(editorCamera, gameCamera, ui);
    }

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
