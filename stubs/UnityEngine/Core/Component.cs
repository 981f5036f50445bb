// Stand-in for UnityEngine: Component and Behaviour, the parts of a GameObject and their enabled state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject != null ? gameObject.name : base.name;
            set
            {
                if (gameObject != null) gameObject.name = value;
            }
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        // Awake/OnEnable when the object becomes active, OnDisable when it stops; MonoBehaviour does the work.
        internal virtual void LifeStart()
        {
        }

        internal virtual void LifeStop()
        {
        }

        // Destroying: OnDisable, then OnDestroy, then marked destroyed; a GameObject runs each step over all its
        // components before the next, as Unity does.
        internal void DestroyNow()
        {
            DisableToDestroy();
            SendDestroy();
            destroyed = true;
        }

        internal virtual void DisableToDestroy()
        {
        }

        internal virtual void SendDestroy()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (EngineLoop.LifeSuspended || gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) LifeStart();
                else LifeStop();
            }
        }

        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy;
    }
}
