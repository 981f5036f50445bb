// Stand-in for UnityEngine: the engine loop the host and tests drive, one call a frame, in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<(Object target, double due)> destroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static double frameTime;
        private static double fixedTime;
        private static int suspended;

        // Each fixed step, after FixedUpdate and the physics step.
        public static event Action FixedStep;

        // Each frame, before Update.
        public static event Action BeforeUpdate;

        // Each frame after LateUpdate, before destroys are carried out.
        public static event Action EndOfFrame;

        // Raised by Reset: every stand-in with static state clears it here.
        public static event Action Resetting;

        public static int FrameCount => Time.frameCount;

        internal static bool LifeSuspended => suspended > 0;

        private sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeatRate;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static void RunFrame()
        {
            Time.frameCount++;
            // Each frame adds exactly FrameTime (1/60 s), scaled by timeScale, however long the
            // real frame took; Unity measures the real time between frames.
            Time.unscaledDeltaTime = FrameTime;
            Time.frameDelta = FrameTime * Time.timeScale;
            frameTime += Time.frameDelta;
            Time.frameTime = (float)frameTime;
            Input.NextFrame();
            SceneManagement.SceneManager.RunPendingLoad();
            RunStarts();
            while (fixedTime + Time.fixedDeltaTime <= frameTime + 1e-9)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.fixedTime = (float)fixedTime;
                Time.inFixedStep = true;
                try
                {
                    Broadcast("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                    FixedStep?.Invoke();
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }
            RunStarts();
            BeforeUpdate?.Invoke();
            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            Broadcast("LateUpdate");
            EndOfFrame?.Invoke();
            RunDestroys();
        }

        // Unity's quit: OnApplicationQuit to the scripts of active objects, then every loaded object and asset
        // disabled and destroyed, then PlayerPrefs written to disk.
        public static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnApplicationQuit");
            }
            DestroyAll();
            PlayerPrefs.Save();
        }

        // Destroys everything and clears all stand-in state so a test can start fresh.
        public static void Reset()
        {
            DestroyAll();
            Resetting?.Invoke();
            gameObjects.Clear();
            behaviours.Clear();
            scriptableObjects.Clear();
            pendingStarts.Clear();
            coroutines.Clear();
            invocations.Clear();
            destroys.Clear();
            frameTime = 0;
            fixedTime = 0;
            suspended = 0;
            Time.Reset();
        }

        private static void DestroyAll()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null) DestroyImmediate(go);
            }
            foreach (ScriptableObject so in scriptableObjects.ToArray()) DestroyImmediate(so);
        }

        // A prefab: a GameObject outside every scene that gets no lifecycle calls; its clones live.
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.isPrefabAsset = true;
            go.sceneHandle = 0;
            return go;
        }

        internal static void Register(Object o)
        {
            if (o is GameObject go) gameObjects.Add(go);
            else if (o is MonoBehaviour mb) behaviours.Add(mb);
            else if (o is ScriptableObject so) scriptableObjects.Add(so);
        }

        internal static void Suspend(bool on) => suspended += on ? 1 : -1;

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (!go.destroyed && !go.transform.root.gameObject.isPrefabAsset) yield return go;
            }
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (ScriptableObject so in scriptableObjects)
                {
                    if (!so.destroyed && type.IsInstanceOfType(so)) found.Add(so);
                }
            }
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            return found;
        }

        // Calls a lifecycle, message or invoked method found by name (private included), with the arguments given;
        // exceptions are logged as Unity does. Stand-ins raise messages such as OnTriggerEnter(other) through it.
        internal static object Send(Object target, string method, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), method, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // A physics message: with its argument where the script's method takes one, else without, as Unity allows.
        internal static void SendMessage(Object target, string method, object argument)
        {
            if (FindMethod(target.GetType(), method, 1) != null) Send(target, method, argument);
            else Send(target, method);
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out MethodInfo found)) return found;
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[(type, name, argCount)] = found;
            return found;
        }

        private static void Broadcast(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && b.enabledLive && !b.destroyed) Send(b, method);
            }
        }

        internal static void QueueStart(MonoBehaviour b) => pendingStarts.Add(b);

        private static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                bool any = false;
                foreach (MonoBehaviour b in pendingStarts.ToArray())
                {
                    if (b.destroyed || b.started)
                    {
                        pendingStarts.Remove(b);
                    }
                    else if (b.enabledLive)
                    {
                        pendingStarts.Remove(b);
                        b.started = true;
                        any = true;
                        if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                    }
                }
                if (!any) return;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs a coroutine up to its next wait; a yielded IEnumerator runs nested until it ends.
        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = current;
                co.yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.yieldFrame >= Time.frameCount) continue;
                // Only WaitForSeconds, a Coroutine and an AsyncOperation hold a coroutine back.
                // Any other yielded value, null included, lets it resume on the next frame after
                // Update. Unity resumes WaitForFixedUpdate after the physics step and
                // WaitForEndOfFrame after rendering.
                bool ready = co.waitingOn switch
                {
                    WaitForSeconds _ => Time.time >= co.resumeTime,
                    Coroutine other => other.done,
                    AsyncOperation operation => operation.isDone,
                    _ => true
                };
                if (ready) Step(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner == (object)owner) Finish(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            invocations.Add(new Invocation { owner = owner, method = method, due = Time.time + time, repeatRate = repeatRate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invocations.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        private static void RunInvokes()
        {
            foreach (Invocation i in invocations.ToArray())
            {
                if (!invocations.Contains(i) || Time.time < i.due) continue;
                if (i.repeatRate > 0f) i.due += i.repeatRate;
                else invocations.Remove(i);
                if (i.owner.destroyed) continue;
                if (FindMethod(i.owner.GetType(), i.method, 0) == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else Send(i.owner, i.method);
            }
        }

        internal static void QueueDestroy(Object target, float delay) => destroys.Add((target, Time.time + delay));

        private static void RunDestroys()
        {
            foreach (var entry in destroys.ToArray())
            {
                if (entry.due > Time.time + 1e-6) continue;
                destroys.Remove(entry);
                DestroyImmediate(entry.target);
            }
            gameObjects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            scriptableObjects.RemoveAll(so => so.destroyed);
        }

        internal static void DestroyImmediate(Object target)
        {
            if (target.destroyed) return;
            switch (target)
            {
                case GameObject go:
                    go.DestroyNow();
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    c.DestroyNow();
                    c.gameObject.components.Remove(c);
                    break;
                case ScriptableObject so:
                    so.DestroyNow();
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }
    }
}
