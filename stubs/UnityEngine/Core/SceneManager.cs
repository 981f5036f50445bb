// Stand-in for UnityEngine.SceneManagement: scenes built in code by builders the host registers; a scene created with local 3D physics has a physics world of its own.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LocalPhysicsMode
    {
        None,
        Physics2D,
        Physics3D
    }

    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;

        public CreateSceneParameters(LocalPhysicsMode physicsMode)
        {
            localPhysicsMode = physicsMode;
        }
    }

    /// <summary>
    /// Unity's Scene also has isLoaded, path, IsValid and GetRootGameObjects, which this struct
    /// lacks.
    /// </summary>
    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public string name => SceneManager.Describe(handle).name;
        public int buildIndex => SceneManager.Describe(handle).buildIndex;
        public PhysicsScene GetPhysicsScene() => new PhysicsScene(SceneManager.PhysicsWorld(handle));
    }

    /// <summary>
    /// Unlike Unity, there is no LoadSceneMode, no additive loading and no sceneLoaded or
    /// activeSceneChanged event.
    /// </summary>
    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly List<(string name, Action build)> registered = new List<(string, Action)>();
        private static readonly Dictionary<int, (string name, int buildIndex)> scenes = new Dictionary<int, (string, int)>();
        private static readonly HashSet<int> localPhysics = new HashSet<int>();
        private static int nextHandle = 2;
        private static (int index, AsyncOperation operation)? pending;

        internal static int ActiveHandle { get; private set; } = 1;

        static SceneManager()
        {
            EngineLoop.Resetting += () =>
            {
                registered.Clear();
                scenes.Clear();
                localPhysics.Clear();
                pending = null;
                ActiveHandle = 1;
            };
        }

        internal static (string name, int buildIndex) Describe(int handle)
        {
            if (handle == DontDestroyOnLoadHandle) return ("DontDestroyOnLoad", -1);
            return scenes.TryGetValue(handle, out var scene) ? scene : ("", -1);
        }

        // Build index = registration order.
        public static void RegisterScene(string name, Action build) => registered.Add((name, build));

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        /// <summary>
        /// A name that is not registered gives index -1, so the error reports build index -1 rather
        /// than naming the scene as Unity's message does.
        /// </summary>
        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName));

        // The load is carried out at the start of the next frame, as in Unity.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (Check(sceneBuildIndex)) pending = (sceneBuildIndex, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName));

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var operation = new AsyncOperation();
            if (Check(sceneBuildIndex)) pending = (sceneBuildIndex, operation);
            return operation;
        }

        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            int handle = nextHandle++;
            scenes[handle] = (sceneName, -1);
            if (parameters.localPhysicsMode == LocalPhysicsMode.Physics3D) localPhysics.Add(handle);
            return new Scene(handle);
        }

        // The physics world an object of this scene is in: the scene's own with local physics, else the main one (0).
        internal static int PhysicsWorld(int handle) => localPhysics.Contains(handle) ? handle : 0;

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.SetScene(scene.handle);

        private static int IndexOf(string sceneName) => registered.FindIndex(s => s.name == sceneName || s.name.EndsWith("/" + sceneName));

        private static bool Check(int index)
        {
            if (index >= 0 && index < registered.Count) return true;
            Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
            return false;
        }

        internal static void RunPendingLoad()
        {
            if (pending == null) return;
            var (index, operation) = pending.Value;
            if (operation != null && !operation.allowSceneActivation) return;
            pending = null;
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (go.transform.parent == null && go.sceneHandle != DontDestroyOnLoadHandle) EngineLoop.DestroyImmediate(go);
            }
            scenes.Clear();
            int handle = nextHandle++;
            scenes[handle] = (registered[index].name, index);
            ActiveHandle = handle;
            registered[index].build();
            if (operation != null) operation.isDone = true;
        }
    }
}
