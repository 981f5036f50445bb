// Stand-in for FMOD for Unity: RuntimeManager creates instances (those the scripts keep log their starts and stops) and keeps buses by path; emitters play and stop their event; nothing sounds.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        private static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();

        static RuntimeManager()
        {
            EngineLoop.Resetting += () =>
            {
                buses.Clear();
                EventInstance.all.Clear();
            };
        }

        // An instance a script keeps (music, snapshots) tells when it starts and stops playing.
        public static EventInstance CreateInstance(string path)
        {
            EventInstance instance = new EventInstance(path);
            instance.state.announced = true;
            return instance;
        }

        public static void PlayOneShot(string path)
        {
            PlayOneShot(path, Vector3.zero);
        }

        /// <summary>
        /// The position is ignored in this stub; FMOD for Unity places a 3D one-shot event at that
        /// position.
        /// </summary>
        public static void PlayOneShot(string path, Vector3 position)
        {
            EventInstance instance = new EventInstance(path);
            instance.start();
            instance.Release();
        }

        /// <summary>
        /// An unknown path gets a new bus in this stub; FMOD for Unity throws BusNotFoundException
        /// when no loaded bank has the bus.
        /// </summary>
        public static Bus GetBus(string path)
        {
            if (!buses.TryGetValue(path, out Bus bus))
            {
                bus = new Bus { state = new Bus.State() };
                buses[path] = bus;
            }
            return bus;
        }
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event = "";

        private EventInstance instance;

        public EventInstance EventInstance => instance;

        public void Play()
        {
            if (string.IsNullOrEmpty(Event))
            {
                return;
            }
            if (!instance.playing)
            {
                instance.Release();
                instance = new EventInstance(Event);
            }
            instance.start();
        }

        public void Stop()
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.Release();
        }

        public bool IsPlaying()
        {
            return instance.playing;
        }

        public void SetParameter(string name, float value)
        {
            instance.SetParameter(name, value);
        }
    }
}
