// Stand-in for FMOD Studio: event instances and buses keep volume, pitch, parameters and playing state (a kept instance logs its starts and stops); nothing sounds.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public struct EventInstance
    {
        internal class State
        {
            public string path;
            public bool playing;
            public bool announced;
            public float pitch = 1f;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        internal static readonly List<State> all = new List<State>();

        internal State state;

        internal EventInstance(string path)
        {
            state = new State { path = path };
            all.Add(state);
        }

        internal bool playing => state != null && state.playing;

        public void start()
        {
            if (state != null)
            {
                Announce(true);
                state.playing = true;
            }
        }

        /// <summary>
        /// The mode is ignored in this stub, so an instance stops at once; FMOD lets an
        /// ALLOWFADEOUT stop play out its fade before the event ends.
        /// </summary>
        public void stop(STOP_MODE mode)
        {
            if (state != null)
            {
                Announce(false);
                state.playing = false;
            }
        }

        private void Announce(bool playing)
        {
            if (state.announced && state.playing != playing)
            {
                UnityEngine.Debug.Log("FMOD: " + state.path + (playing ? " plays" : " stops"));
            }
        }

        internal void Release()
        {
            all.Remove(state);
        }

        public void setPitch(float pitch)
        {
            if (state != null)
            {
                state.pitch = pitch;
            }
        }

        internal void SetParameter(string name, float value)
        {
            if (state != null)
            {
                state.parameters[name] = value;
            }
        }

        public void getParameter(string name, out ParameterInstance parameter)
        {
            parameter = new ParameterInstance(state, name);
        }
    }

    public struct ParameterInstance
    {
        private readonly EventInstance.State owner;
        private readonly string name;

        internal ParameterInstance(EventInstance.State owner, string name)
        {
            this.owner = owner;
            this.name = name;
        }

        public void setValue(float value)
        {
            if (owner != null)
            {
                owner.parameters[name] = value;
            }
        }
    }

    // No banks route events here, so every bus carries every event.
    public struct Bus
    {
        internal class State
        {
            public float volume = 1f;
        }

        internal State state;

        public void setVolume(float volume)
        {
            if (state != null)
            {
                state.volume = volume;
            }
        }

        public void stopAllEvents(STOP_MODE mode)
        {
            if (state != null)
            {
                foreach (EventInstance.State instance in EventInstance.all)
                {
                    instance.playing = false;
                }
            }
        }
    }
}
