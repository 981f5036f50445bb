// Stand-in for Bolt: entity states keep their properties locally and call the callbacks added on a property path when it changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bolt
{
    public delegate void PropertyCallback(IState state, string path, ArrayIndices indices);

    public class ArrayIndices
    {
    }

    public class NetworkTransform
    {
    }

    public interface IState
    {
        void AddCallback(string path, PropertyCallback callback);
        void RemoveCallback(string path, PropertyCallback callback);
        void RemoveAllCallbacks();
        void SetTransforms(NetworkTransform transform, Transform simulate);
        void SetTransforms(NetworkTransform transform, Transform simulate, Transform render);
    }

    public abstract class NetworkState : IState
    {
        private readonly Dictionary<string, List<PropertyCallback>> callbacks = new Dictionary<string, List<PropertyCallback>>();

        public void AddCallback(string path, PropertyCallback callback)
        {
            if (!callbacks.TryGetValue(path, out List<PropertyCallback> list))
            {
                list = new List<PropertyCallback>();
                callbacks[path] = list;
            }
            list.Add(callback);
        }

        public void RemoveCallback(string path, PropertyCallback callback)
        {
            if (callbacks.TryGetValue(path, out List<PropertyCallback> list))
            {
                list.Remove(callback);
            }
        }

        public void RemoveAllCallbacks()
        {
            callbacks.Clear();
        }

        /// <summary>
        /// Empty in this stub, so the transform is never bound; in Bolt this ties the transform to
        /// the state so that it is synced and smoothed.
        /// </summary>
        public void SetTransforms(NetworkTransform transform, Transform simulate)
        {
        }

        public void SetTransforms(NetworkTransform transform, Transform simulate, Transform render)
        {
        }

        /// <summary>Stores the value and, if it differs, calls the callbacks on the path.</summary>
        protected void Set<T>(ref T field, T value, string path)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            if (callbacks.TryGetValue(path, out List<PropertyCallback> list))
            {
                foreach (PropertyCallback callback in list.ToArray())
                {
                    callback(this, path, null);
                }
            }
        }
    }
}
