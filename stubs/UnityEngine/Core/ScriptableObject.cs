// Stand-in for UnityEngine: ScriptableObject, data assets created in code (Awake and OnEnable on creation).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// Unity also has CreateInstance(string className), which this stub lacks.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Start(so);
            return so;
        }

        internal static void Start(ScriptableObject so)
        {
            EngineLoop.Register(so);
            EngineLoop.Send(so, "Awake");
            EngineLoop.Send(so, "OnEnable");
        }

        internal void DestroyNow()
        {
            EngineLoop.Send(this, "OnDisable");
            EngineLoop.Send(this, "OnDestroy");
            destroyed = true;
        }
    }
}
