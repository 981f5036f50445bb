// Stand-in for UnityEngine Events: UnityEvent and UnityAction keep their listeners and invoke them in order, the scene's persistent calls first; Instantiate copies the persistent calls onto the copy's targets.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [System.Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        // The calls a scene or prefab holds: kept as target and method, so a copy made by Instantiate
        // calls the copy of its target, as Unity's serialized listeners do.
        [SerializeField] private List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        // Host: a call set up in the scene or prefab (a public method without parameters of a component).
        public void AddPersistentListener(UnityAction call)
        {
            persistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
        }

        public void Invoke()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                call.target.GetType().GetMethod(call.methodName, System.Type.EmptyTypes).Invoke(call.target, null);
            }
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    [System.Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [System.Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
