using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Rules of the engine stand-in that the jobs rest on, through the game's own scripts.
public class EngineLoopTests : EngineTest
{
    [Fact]
    public void DisableAfterTimeWaitsItsSecondsFromEnable()
    {
        var go = new GameObject("Flash");
        go.SetActive(false);
        // The delay is set while the object is inactive, so the timer counts from the
        // SetActive(true) below.
        Set(go.AddComponent<DisableAfterTime>(), "disableTime", 1f);
        go.SetActive(true);

        // One second is 60 frames: still on after 55, off by 65.
        EngineLoop.RunFrames(55);
        Assert.True(go.activeSelf);
        EngineLoop.RunFrames(10);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void InstantiatedPropRandomizesItsOwnChild()
    {
        GameObject prefab = EngineLoop.CreatePrefab("Prop");
        var mesh = new GameObject("Mesh");
        mesh.transform.SetParent(prefab.transform);
        var randomizer = prefab.AddComponent<TransformRandomizer>();
        randomizer.editTransform = mesh.transform;
        randomizer.enableRandomization = true;
        randomizer.minMultiplier = randomizer.maxMultiplier = 2f;

        // Cloning copies the whole hierarchy and points editTransform at the clone's own child,
        // never at the prefab's.
        TransformRandomizer clone = Object.Instantiate(randomizer, new Vector3(1f, 0f, 0f), Quaternion.identity);
        EngineLoop.RunFrame();

        Assert.NotSame(mesh.transform, clone.editTransform);
        Assert.Same(clone.transform, clone.editTransform.parent);
        // The range leaves room around the fixed multiplier of 2.
        Assert.InRange(clone.editTransform.localScale.x, 1.6f, 2.4f);
        Assert.Equal(Vector3.one, mesh.transform.localScale);
        Assert.Equal("Prop(Clone)", clone.name);
    }

    [Fact]
    public void DelayedSceneLoadSwitchesOnlyAfterItsDelay()
    {
        // Build index 1 is the second registered scene, Menu, as the assertions below expect.
        SceneManager.RegisterScene("Splash", () => Set(new GameObject("Loader").AddComponent<LoadSceneDelayed>(), "buildIndex", 1));
        SceneManager.RegisterScene("Menu", () => new GameObject("Menu"));
        SceneManager.LoadScene("Splash");

        // The switch has to come between frame 200 and frame 260.
        EngineLoop.RunFrames(200);
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);
        EngineLoop.RunFrames(60);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // The loader belongs to Splash and goes with it.
        Assert.Null(GameObject.Find("Loader"));
        Assert.NotNull(GameObject.Find("Menu"));
    }

    [Fact]
    public void KeyPressTogglesOnceWhileHeld()
    {
        var target = new GameObject("Target");
        Set(new GameObject("Toggle").AddComponent<ToggleGameObjectVisibility>(), "go", target);

        Input.SetKey(KeyCode.N, true);
        // Held for five frames, the key counts as one press.
        EngineLoop.RunFrames(5);
        Assert.False(target.activeSelf);
        Input.SetKey(KeyCode.N, false);
        // A release and a fresh press between two frames still count as a new press, which toggles
        // back.
        Input.SetKey(KeyCode.N, true);
        EngineLoop.RunFrame();
        Assert.True(target.activeSelf);
    }
}
