// Stand-in for UnityEngine: GameObject, a named holder of components with active state, tag and layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isPrefabAsset;
        internal int sceneHandle;
        private Transform transformValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            transformValue = (Transform)Activator.CreateInstance(typeof(Transform), true);
            transformValue.gameObject = this;
            components.Add(transformValue);
            EngineLoop.Register(this);
        }

        public Transform transform => transformValue;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfValue || destroyed) return false;
                Transform parent = transformValue.parent;
                return parent == null ? !isPrefabAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        internal void SetScene(int handle)
        {
            sceneHandle = handle;
            foreach (Transform child in transformValue.children) child.gameObject.SetScene(handle);
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) RefreshLife();
        }

        // Brings each component of this hierarchy in line with its active state (Awake/OnEnable/OnDisable).
        internal void RefreshLife()
        {
            if (EngineLoop.LifeSuspended) return;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed) continue;
                if (activeInHierarchy) c.LifeStart();
                else c.LifeStop();
            }
            foreach (Transform child in transformValue.children.ToArray()) child.gameObject.RefreshLife();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Components named by [RequireComponent] are added first when missing, as Unity does.
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && !required.IsAbstract && GetComponent(required) == null) AddComponent(required);
                }
            }
            Component c = AddComponentSilently(componentType);
            if (activeInHierarchy && !EngineLoop.LifeSuspended) c.LifeStart();
            return c;
        }

        internal Component AddComponentSilently(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                transformValue.MoveTo(t);
                components[0] = t;
                transformValue = t;
            }
            else
            {
                components.Add(c);
                EngineLoop.Register(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed) return t;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, true, includeInactive);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, true, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        private void Collect<T>(List<T> found, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed) found.Add(t);
            }
            if (!children) return;
            foreach (Transform child in transformValue.children) child.gameObject.Collect(found, true, includeInactive);
        }

        // Finds an active object by name, or by a path of names from a root separated by '/'.
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (slash < 0)
                {
                    if (go.name == name) return go;
                }
                else if (go.transform.parent == null && go.name == first)
                {
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Any tag string is accepted here, and one that no object carries gives null; Unity throws
        /// a UnityException for a tag that is not defined in its tag manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (go.activeInHierarchy && go.tag == tag) return go;
            }
            return null;
        }

        // As Unity does: every component of the hierarchy gets OnDisable, then every one OnDestroy, and only
        // then are they marked destroyed, so each script still finds its siblings.
        internal void DestroyNow()
        {
            EachComponent(c => c.DisableToDestroy());
            EachComponent(c => c.SendDestroy());
            MarkDestroyed();
        }

        private void EachComponent(Action<Component> step)
        {
            foreach (Component c in components.ToArray())
            {
                if (!c.destroyed) step(c);
            }
            foreach (Transform child in transformValue.children.ToArray()) child.gameObject.EachComponent(step);
        }

        private void MarkDestroyed()
        {
            foreach (Transform child in transformValue.children.ToArray()) child.gameObject.MarkDestroyed();
            foreach (Component c in components) c.destroyed = true;
            transformValue.Detach();
            destroyed = true;
        }
    }
}
