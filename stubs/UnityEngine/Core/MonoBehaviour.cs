// Stand-in for UnityEngine: MonoBehaviour, the scripts' base, with Unity's lifecycle calls, coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enabledLive;
        internal bool started;

        internal override void LifeStart()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Send(this, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabledValue && !enabledLive)
            {
                enabledLive = true;
                if (!started) EngineLoop.QueueStart(this);
                EngineLoop.Send(this, "OnEnable");
            }
        }

        internal override void LifeStop()
        {
            if (!gameObject.activeInHierarchy) EngineLoop.StopCoroutines(this);
            if (!enabledLive) return;
            enabledLive = false;
            EngineLoop.Send(this, "OnDisable");
        }

        internal override void DisableToDestroy()
        {
            if (enabledLive)
            {
                enabledLive = false;
                EngineLoop.Send(this, "OnDisable");
            }
        }

        internal override void SendDestroy()
        {
            if (awoken) EngineLoop.Send(this, "OnDestroy");
            EngineLoop.StopCoroutines(this);
            EngineLoop.CancelInvokes(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
    }
}
