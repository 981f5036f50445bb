using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class EditorTests : GameTest
{
    private readonly LevelEditorUI editor;

    public EditorTests()
    {
        SceneManager.LoadScene(Scenes.LevelEditorScene);
        EngineLoop.RunFrame();
        editor = Object.FindObjectOfType<LevelEditorUI>();
    }

    private T Field<T>(string name)
    {
        return (T)typeof(LevelEditorUI).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
    }

    private bool Shown(string panel)
    {
        return Field<GameObject>(panel).activeSelf;
    }

    private static void Key(KeyCode key, int frames = 1)
    {
        Input.SetKey(key, true);
        EngineLoop.RunFrames(frames);
        Input.SetKey(key, false);
        EngineLoop.RunFrame();
    }

    // The palette button of the object: its label raises the pick, as the button's click would.
    private GameObject Place(string prefabName)
    {
        Object.FindObjectsOfType<PrefabLabel>().First(label => Get(label, "levelEditorObject").Prefab.name == prefabName).SpawnSelectedObject();
        EngineLoop.RunFrame();
        return editor.selectedObj;
    }

    private static LevelEditorObject Get(PrefabLabel label, string field)
    {
        return (LevelEditorObject)typeof(PrefabLabel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(label);
    }

    [Fact]
    public void TheEditorOpensOnItsWelcomeThenThemesAndEditingBuildsThePaletteBoundsAndSpawnPoints()
    {
        Assert.True(Shown("welcomeMessageUI"));
        Assert.False(Shown("themeSelectUI"));

        editor.SelectTheme();
        Assert.True(Shown("themeSelectUI"));
        Assert.False(Shown("welcomeMessageUI"));

        editor.EnterEditState("Factory");
        EngineLoop.RunFrame();
        Assert.True(Shown("objectListUI"));
        Assert.True(Shown("toolTipUI"));
        Assert.False(Shown("themeSelectUI"));
        Assert.Equal(new[] { "Common", "Blockers", "Destructables", "Hazards", "Props", "Misc" },
            Object.FindObjectsOfType<CategoryLabel>().Select(label => label.GetComponent<Text>().text));
        Assert.Contains(Object.FindObjectsOfType<PrefabLabel>(), label => Get(label, "levelEditorObject").Prefab.name == "PowerupSpawn");
        Assert.Equal(2, editor.spawnedObjects.Count);
        Assert.NotNull(Object.FindObjectOfType<SpawnLocations>());
        Assert.True(GameObject.Find("LevelEditorCamera").activeSelf);
        Assert.False(GameObject.Find("cameraholder") != null);

        // The camera flies along the world axes while a key is held and speeds up as it is held.
        Transform camera = Object.FindObjectOfType<LevelEditorCamera>().transform;
        Key(KeyCode.W, 3);
        Assert.True(camera.position.z > 0.3f);
        Assert.Equal(0f, camera.position.x);

        // New and save dialogs open; closing a window lets the camera move again.
        editor.NewButton();
        Assert.True(Shown("newLevelUI"));
        editor.SaveButton();
        Assert.False(LevelEditorUI.moveCamera);
        editor.CloseWindow(Field<GameObject>("saveLevelUI"));
        Assert.False(Shown("saveLevelUI"));
        Assert.True(LevelEditorUI.moveCamera);

        // Back to the theme select, the placed objects and the palette are cleared.
        editor.SelectTheme();
        EngineLoop.RunFrame();
        Assert.Empty(Object.FindObjectsOfType<PrefabLabel>());
        Assert.Null(Object.FindObjectOfType<SpawnLocations>());
    }

    [Fact]
    public void APlacedObjectIsHeldTurnedScaledAndDroppedOrDeleted()
    {
        editor.EnterEditState("Factory");
        EngineLoop.RunFrame();

        GameObject station = Place("PowerupSpawn");
        Assert.Equal("Spawned Level", station.transform.parent.name);
        Assert.Contains(station, editor.spawnedObjects);
        Assert.True(editor.holdingObject.removable);
        Assert.True(Shown("holdingRemovableObjectUI"));

        Key(KeyCode.R);
        Key(KeyCode.X);
        Assert.Equal(45f, station.transform.eulerAngles.y, 3);
        Assert.Equal(Vector3.one * 1.5f, station.transform.localScale);
        Key(KeyCode.Mouse0);
        Assert.Null(editor.selectedObj);
        Assert.False(editor.holdingObject.variable);
        Assert.False(Shown("holdingRemovableObjectUI"));

        GameObject second = Place("PowerupSpawn");
        Key(KeyCode.Escape);
        Assert.True(second == null);
        Assert.False(editor.holdingObject.variable);
        Assert.Single(Object.FindObjectsOfType<PowerupSpawn>());
    }

    // A right click on the object: its raycast hit (which physics would give) selects it and opens
    // the panels for its kind.
    private void RightClick(GameObject target, string kind)
    {
        editor.selectedObj = target;
        typeof(LevelEditorUI).GetMethod("ConfigureSettings", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, new object[] { kind });
    }

    [Fact]
    public void SettingsPanelsShowAnObjectsValuesAndTheCKeyAppliesTheEditedOnes()
    {
        editor.EnterEditState("Factory");
        EngineLoop.RunFrame();
        GameObject station = Place("PowerupSpawn");
        Key(KeyCode.R);
        Key(KeyCode.Mouse0);

        RightClick(station, "Powerup");
        Assert.True(Shown("objectSettingsUI"));
        Transform panels = Field<GameObject>("objectSettingsUI").transform;
        Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => panels.GetChild(i).gameObject.activeSelf));
        Assert.Equal(45f, float.Parse(panels.GetChild(0).GetComponentsInChildren<Text>()[4].text), 3);
        Toggle random = panels.GetComponentInChildren<Toggle>();
        InputField respawn = panels.GetChild(2).GetComponentInChildren<InputField>();
        Assert.True(random.isOn);
        Assert.Equal("6", respawn.text);

        respawn.text = "8";
        Key(KeyCode.C);
        PowerupSpawn spawn = station.GetComponent<PowerupSpawn>();
        Assert.True(spawn.setRandomWithinCategory);
        Assert.Equal(8f, spawn.respawnTime);
        Assert.Equal(45f, station.transform.eulerAngles.y, 3);
        Assert.False(Shown("objectSettingsUI"));

        // A hazard from the theme's palette gets one row per number field, labelled with its name.
        editor.EnterEditState("Natural");
        EngineLoop.RunFrame();
        GameObject volcano = Place("Volcano");
        Key(KeyCode.Mouse0);
        RightClick(volcano, "Hazard");
        Assert.True(panels.GetChild(3).gameObject.activeSelf);
        InputField[] rows = panels.GetChild(3).GetComponentsInChildren<InputField>();
        Assert.Equal(new[] { "5", "20", "3", "10", "3" }, rows.Select(row => row.text));
        Assert.Equal(new[] { "minRadius", "maxRadius", "startDelay", "spawnRate", "volcanostonesPerSecond" },
            panels.GetChild(3).GetComponentsInChildren<Text>().Select(text => text.text));

        rows[1].text = "12";
        Key(KeyCode.C);
        Assert.Equal(12.0, volcano.GetComponent<Volcano>().maxRadius);
        Assert.Equal(5.0, volcano.GetComponent<Volcano>().minRadius);
    }

    // The level's objects as they were placed: a turned, scaled powerup station with a longer
    // respawn and a volcano with a shorter reach.
    private static void AssertLevel()
    {
        PowerupSpawn station = Object.FindObjectOfType<PowerupSpawn>();
        Assert.Equal(new Vector3(3, 0, 2), station.transform.position);
        Assert.Equal(45f, station.transform.eulerAngles.y, 3);
        Assert.Equal(Vector3.one * 1.5f, station.transform.localScale);
        Assert.Equal(8f, station.respawnTime);
        Assert.Equal(12.0, Object.FindObjectOfType<Volcano>().maxRadius);
        Assert.Single(Object.FindObjectsOfType<SpawnLocations>(), spawns => spawns.GetComponent<LevelEntity>() != null);
    }

    [Fact]
    public void ASavedLevelLoadsBackInTheEditorAndInAMatchWithTheSameObjects()
    {
        // A name of the run's own: the editor saves into the build's Resources folder, which runs share.
        string name = "EditorTest" + System.Guid.NewGuid().ToString("N");
        string file = Scenes.CustomLevelsFolder + "Natural/" + name + ".json";
        try
        {
            editor.EnterEditState("Natural");
            EngineLoop.RunFrame();
            GameObject station = Place("PowerupSpawn");
            station.transform.position = new Vector3(3, 0, 2);
            Key(KeyCode.R);
            Key(KeyCode.X);
            Key(KeyCode.Mouse0);
            RightClick(station, "Powerup");
            Field<GameObject>("objectSettingsUI").GetComponentsInChildren<InputField>()[0].text = "8";
            Key(KeyCode.C);
            GameObject volcano = Place("Volcano");
            Key(KeyCode.Mouse0);
            RightClick(volcano, "Hazard");
            Field<GameObject>("objectSettingsUI").transform.GetChild(3).GetComponentsInChildren<InputField>()[1].text = "12";
            Key(KeyCode.C);

            editor.SaveButton();
            Text levelName = Field<GameObject>("saveLevelUI").AddComponent<Text>();
            levelName.text = name;
            editor.SaveLevel(levelName);
            Assert.False(Shown("saveLevelUI"));
            Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
            Assert.Equal("Natural", (string)json["Theme"]);
            Assert.Equal(new[] { "PowerupSpawn", "SpawnLocations", "Volcano" }, json["objectsDataID"].Select(id => (string)id).OrderBy(id => id));

            editor.SelectTheme();
            editor.LoadButton();
            EngineLoop.RunFrame();
            Object.FindObjectsOfType<CustomLevelLabel>().Single(label => label.GetComponentInChildren<Text>().text == name).Clicked();
            EngineLoop.RunFrame();
            Assert.True(Shown("objectListUI"));
            AssertLevel();

            Boot();
            StartMatch();
            Object.FindObjectOfType<LevelManager>().DebugLoadLevel(Theme.Natural, "EditorLevels/Custom/Natural/" + name);
            EngineLoop.RunFrames(120);
            Assert.Equal(name, LevelManager.CurrentLevel);
            AssertLevel();
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void TestModeSwapsToTheGameCameraAndStopsTheEditingKeysUntilItEnds()
    {
        editor.EnterEditState("Factory");
        EngineLoop.RunFrame();
        GameObject station = Place("PowerupSpawn");

        editor.TestButton();
        Assert.True(Shown("testLevelUI"));
        Assert.False(Shown("toolTipUI"));
        Assert.NotNull(GameObject.Find("cameraholder"));
        Assert.Null(GameObject.Find("LevelEditorCamera"));
        Key(KeyCode.R);
        Assert.Equal(0f, station.transform.eulerAngles.y);

        editor.ExitTestMode();
        Assert.False(Shown("testLevelUI"));
        Assert.True(Shown("toolTipUI"));
        Assert.NotNull(GameObject.Find("LevelEditorCamera"));
        Key(KeyCode.R);
        Assert.Equal(45f, station.transform.eulerAngles.y, 3);
    }
}
