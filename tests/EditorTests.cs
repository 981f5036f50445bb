using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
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

    private bool Shown(string panel)
    {
        return Get<GameObject>(editor, panel).activeSelf;
    }

    private static void Key(KeyCode key, int frames = 1)
    {
        Input.SetKey(key, true);
        EngineLoop.RunFrames(frames);
        Input.SetKey(key, false);
        EngineLoop.RunFrame();
    }

    // A left click on the UI object of that name or showing it, as the host's click command gives it.
    private static void Click(string name)
    {
        EventSystem.current.Click(Program.Clicked(name));
        EngineLoop.RunFrame();
    }

    // The mouse moved over a point of the arena and a button pressed there, in one frame.
    private static void MouseAt(Vector3 point, KeyCode button)
    {
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(point));
        Key(button);
    }

    [Fact]
    public void TheEditorOpensOnItsWelcomeThenThemesAndEditingBuildsThePaletteBoundsAndSpawnPoints()
    {
        Assert.True(Shown("welcomeMessageUI"));
        Assert.False(Shown("themeSelectUI"));

        Click("Start");
        Assert.True(Shown("themeSelectUI"));
        Assert.False(Shown("welcomeMessageUI"));

        Click("Factory");
        Assert.True(Shown("objectListUI"));
        Assert.True(Shown("toolTipUI"));
        Assert.False(Shown("themeSelectUI"));
        Assert.Equal(new[] { "Common", "Blockers", "Destructables", "Hazards", "Props", "Misc" },
            Object.FindObjectsOfType<CategoryLabel>().Select(label => label.GetComponent<Text>().text));
        Assert.Contains(Object.FindObjectsOfType<PrefabLabel>(), label => label.GetComponent<Image>().sprite.name == "PowerupSpawn");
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
        Click("New");
        Assert.True(Shown("newLevelUI"));
        Click("Save");
        Assert.False(LevelEditorUI.moveCamera);
        Click("Close Save");
        Assert.False(Shown("saveLevelUI"));
        Assert.True(LevelEditorUI.moveCamera);

        // A new level goes back to the theme select, and the placed objects and the palette are cleared.
        Click("Confirm New");
        Assert.Empty(Object.FindObjectsOfType<PrefabLabel>());
        Assert.Null(Object.FindObjectOfType<SpawnLocations>());
    }

    [Fact]
    public void APlacedObjectIsHeldTurnedScaledAndDropped()
    {
        Click("Start");
        Click("Factory");

        Click("PowerupSpawn");
        GameObject station = editor.selectedObj;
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
    }

    // Where an object stands, to float precision (the mouse ray gives it back through the screen).
    private static void AssertAt(Vector3 expected, Component placed)
    {
        Assert.True(expected == placed.transform.position, "at " + placed.transform.position.ToString("F4"));
    }

    // The level's objects as they were placed and set: the moved powerup station with a longer
    // respawn and the laser turret turning faster.
    private static void AssertLevel()
    {
        PowerupSpawn station = Assert.Single(Object.FindObjectsOfType<PowerupSpawn>());
        AssertAt(new Vector3(5, 0, -3), station);
        Assert.Equal(8f, station.respawnTime);
        LaserTurret turret = Object.FindObjectOfType<LaserTurret>();
        AssertAt(new Vector3(-8, 0, -4), turret);
        Assert.Equal(120.0, turret.seekingRotationSpeed);
        Assert.Single(Object.FindObjectsOfType<SpawnLocations>(), spawns => spawns.GetComponent<LevelEntity>() != null);
    }

    [Fact]
    public void ALevelBuiltWithTheMouseIsSavedUnderATypedNameLoadsBackInTheEditorAndInAMatch()
    {
        // A name of the run's own: the editor saves into the build's Resources folder, which runs share.
        string name = "EditorTest" + System.Guid.NewGuid().ToString("N");
        string file = Scenes.CustomLevelsFolder + "Laser/" + name + ".json";
        try
        {
            Click("Start");
            Click("Laser");
            // Two palette objects dropped where the mouse is; a third one is placed, picked up again and deleted.
            Click("PowerupSpawn");
            MouseAt(new Vector3(3, 0, 2), KeyCode.Mouse0);
            Click("LaserTurret");
            MouseAt(new Vector3(-8, 0, -4), KeyCode.Mouse0);
            Click("PowerupSpawn");
            MouseAt(new Vector3(8, 0, 4), KeyCode.Mouse0);
            MouseAt(new Vector3(8, 0, 4), KeyCode.Mouse0);
            Key(KeyCode.Escape);
            EngineLoop.RunFrame();
            PowerupSpawn station = Assert.Single(Object.FindObjectsOfType<PowerupSpawn>());
            AssertAt(new Vector3(3, 0, 2), station);
            // The station is picked up and dropped further on.
            MouseAt(new Vector3(3, 0, 2), KeyCode.Mouse0);
            MouseAt(new Vector3(5, 0, -3), KeyCode.Mouse0);
            Assert.False(editor.holdingObject.variable);

            // A right click opens the station's panels; its typed respawn time is written back by C.
            MouseAt(new Vector3(5, 0, -3), KeyCode.Mouse1);
            Transform panels = Get<GameObject>(editor, "objectSettingsUI").transform;
            Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => panels.GetChild(i).gameObject.activeSelf));
            Click("Respawn");
            // The click selects the 6 the field shows; the typed 8 replaces it.
            Input.Type("8");
            EngineLoop.RunFrame();
            Key(KeyCode.C);
            Assert.Equal(8f, station.respawnTime);
            Assert.False(Shown("objectSettingsUI"));

            // The turret's panel has a row per number field, labelled with its name.
            MouseAt(new Vector3(-8, 0, -4), KeyCode.Mouse1);
            Assert.True(panels.GetChild(3).gameObject.activeSelf);
            Assert.Equal("seekingRotationSpeed", panels.GetChild(3).GetComponentInChildren<Text>().text);
            Click("Value");
            Input.Type("120");
            EngineLoop.RunFrame();
            Key(KeyCode.C);
            Assert.Equal(120.0, Object.FindObjectOfType<LaserTurret>().seekingRotationSpeed);

            Click("Save");
            Click("Level Name");
            Input.Type(name);
            EngineLoop.RunFrame();
            Click("Confirm Save");
            Assert.False(Shown("saveLevelUI"));
            Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
            Assert.Equal("Laser", (string)json["Theme"]);
            Assert.Equal(new[] { "LaserTurret", "PowerupSpawn", "SpawnLocations" }, json["objectsDataID"].Select(id => (string)id).OrderBy(id => id));

            // Test play swaps to the game camera; its end swaps back.
            Click("Test");
            Assert.NotNull(GameObject.Find("cameraholder"));
            Assert.Null(GameObject.Find("LevelEditorCamera"));
            Click("Exit Test");
            Assert.NotNull(GameObject.Find("LevelEditorCamera"));

            Click("New");
            Click("Confirm New");
            Click("Laser");
            Assert.Null(Object.FindObjectOfType<PowerupSpawn>());
            Assert.Null(Object.FindObjectOfType<LaserTurret>());
            Click("Load");
            Click(name);
            EngineLoop.RunFrame();
            Assert.True(Shown("objectListUI"));
            AssertLevel();

            Boot();
            StartMatch();
            Object.FindObjectOfType<LevelManager>().DebugLoadLevel(Theme.Laser, "EditorLevels/Custom/Laser/" + name);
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
    public void ALevelHoldingACrusherAGunAndAMovedSpawnPointIsSavedAndLoadsBackInTheEditor()
    {
        string name = "EditorTest" + System.Guid.NewGuid().ToString("N");
        string file = Scenes.CustomLevelsFolder + "Factory/" + name + ".json";
        try
        {
            Click("Start");
            Click("Factory");
            // The crusher's script holds its network script's handler in a public delegate.
            Click("Crusher");
            MouseAt(new Vector3(6, 0, 2), KeyCode.Mouse0);
            Click("ProjectileGun");
            MouseAt(new Vector3(-8, 0, 4), KeyCode.Mouse0);
            // The first spawn point is picked where the shipped levels put it and dropped further in.
            MouseAt(new Vector3(-12, 0, -8), KeyCode.Mouse0);
            MouseAt(new Vector3(-10, 0, -6), KeyCode.Mouse0);
            Assert.False(editor.holdingObject.variable);

            Click("Save");
            Click("Level Name");
            Input.Type(name);
            EngineLoop.RunFrame();
            Click("Confirm Save");

            Click("New");
            Click("Confirm New");
            Click("Factory");
            Click("Load");
            Click(name);
            EngineLoop.RunFrame();
            AssertAt(new Vector3(6, 0, 2), Assert.Single(Object.FindObjectsOfType<Crusher>()));
            AssertAt(new Vector3(-8, 0, 4), Assert.Single(Object.FindObjectsOfType<ProjectileGun>()));
            Transform spawns = Assert.Single(Object.FindObjectsOfType<SpawnLocations>()).transform;
            AssertAt(new Vector3(-10, 0, -6), spawns.GetChild(0));
            AssertAt(new Vector3(12, 0, 8), spawns.GetChild(1));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void WhileTestPlayingTheEditingKeysDoNothing()
    {
        Click("Start");
        Click("Factory");
        Click("PowerupSpawn");
        GameObject station = editor.selectedObj;

        Click("Test");
        Assert.True(Shown("testLevelUI"));
        Assert.False(Shown("toolTipUI"));
        Key(KeyCode.R);
        Assert.Equal(0f, station.transform.eulerAngles.y);

        Click("Exit Test");
        Assert.False(Shown("testLevelUI"));
        Assert.True(Shown("toolTipUI"));
        Key(KeyCode.R);
        Assert.Equal(45f, station.transform.eulerAngles.y, 3);
    }
}
