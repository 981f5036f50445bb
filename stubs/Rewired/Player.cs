// Stand-in for Rewired: a player whose action values the host sets, from its last pad or else the keyboard; reads see them from the next frame, and input-event delegates fire then, save for actions whose map category the rule sets switch off.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum UpdateLoopType
    {
        Update
    }

    public enum InputActionEventType
    {
        ButtonJustPressed,
        ButtonPressed,
        AxisRawPositive,
        AxisJustPositive,
        AxisActiveOrJustInactive,
        AxisActiveChanged
    }

    public struct InputActionEventData
    {
        public string actionName { get; internal set; }
    }

    public struct InputActionSourceData
    {
        public ControllerMap controllerMap { get; internal set; }
    }

    public class Player
    {
        private class ActionState
        {
            public float value;
            public float current;
            public float previous;
            public ControllerMap source;
        }

        private readonly Dictionary<string, ActionState> actions = new Dictionary<string, ActionState>();
        private readonly List<(Action<InputActionEventData> callback, InputActionEventType type)> delegates =
            new List<(Action<InputActionEventData>, InputActionEventType)>();
        private readonly Dictionary<int, float> vibration = new Dictionary<int, float>();
        private readonly KeyboardMap keyboardMap = new KeyboardMap();

        public readonly int id;
        public readonly ControllerHelper controllers = new ControllerHelper();

        internal Player(int id)
        {
            this.id = id;
        }

        // Host: holds the action down (value 1), from source, or the pad last given to the player, or the keyboard.
        public void Press(string action, ControllerMap source = null)
        {
            SetAxis(action, 1f, source);
        }

        // Host: lets the action go (value 0).
        public void Release(string action)
        {
            SetAxis(action, 0f);
        }

        // Host: sets an axis action's value (-1 to 1).
        public void SetAxis(string action, float value, ControllerMap source = null)
        {
            if (!actions.TryGetValue(action, out ActionState state))
            {
                state = new ActionState();
                actions[action] = state;
            }
            state.value = value;
            if (value != 0f || state.source == null)
            {
                Controller pad = controllers.Controllers.Count > 0 ? controllers.Controllers[controllers.Controllers.Count - 1] : null;
                state.source = source ?? (ControllerMap)pad?.map ?? keyboardMap;
            }
        }

        // An action reads nothing while the maps of its category are switched off.
        private bool Read(string action, out ActionState state) => actions.TryGetValue(action, out state) && controllers.maps.Enabled(action);

        public float GetAxis(string action) => Read(action, out ActionState s) ? s.current : 0f;

        public bool GetButton(string action) => GetAxis(action) > 0f;

        public bool GetButtonDown(string action) => Read(action, out ActionState s) && s.current > 0f && s.previous <= 0f;

        public bool GetButtonUp(string action) => Read(action, out ActionState s) && s.current <= 0f && s.previous > 0f;

        public bool GetAnyButton() => Any(s => s.current > 0f);

        public bool GetAnyButtonDown() => Any(s => s.current > 0f && s.previous <= 0f);

        public bool GetAnyNegativeButton() => Any(s => s.current < 0f);

        /// <summary>
        /// Gives the last source stored for the action, even after release and while its category
        /// is switched off, whereas Rewired lists only the sources now contributing to its value.
        /// </summary>
        public IList<InputActionSourceData> GetCurrentInputSources(string action)
        {
            List<InputActionSourceData> sources = new List<InputActionSourceData>();
            if (actions.TryGetValue(action, out ActionState s))
            {
                sources.Add(new InputActionSourceData { controllerMap = s.source });
            }
            return sources;
        }

        /// <summary>
        /// The level is only stored per motor and no pad vibrates, unlike Rewired, which drives the
        /// controller's motors.
        /// </summary>
        public void SetVibration(int motorIndex, float motorLevel)
        {
            vibration[motorIndex] = motorLevel;
        }

        /// <summary>
        /// updateLoop is ignored here: every delegate fires from NextFrame, which runs before
        /// Update.
        /// </summary>
        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            delegates.Add((callback, eventType));
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType)
        {
            int index = delegates.IndexOf((callback, eventType));
            if (index >= 0)
            {
                delegates.RemoveAt(index);
            }
        }

        private bool Any(Predicate<ActionState> match)
        {
            foreach (KeyValuePair<string, ActionState> pair in actions)
            {
                if (controllers.maps.Enabled(pair.Key) && match(pair.Value))
                {
                    return true;
                }
            }
            return false;
        }

        internal void NextFrame()
        {
            foreach (KeyValuePair<string, ActionState> pair in actions)
            {
                pair.Value.previous = pair.Value.current;
                pair.Value.current = controllers.maps.Enabled(pair.Key) ? pair.Value.value : 0f;
            }
            var snapshot = delegates.ToArray();
            foreach (KeyValuePair<string, ActionState> pair in new List<KeyValuePair<string, ActionState>>(actions))
            {
                ActionState s = pair.Value;
                foreach (var d in snapshot)
                {
                    if (controllers.maps.Enabled(pair.Key) && Fires(d.type, s.current, s.previous))
                    {
                        try
                        {
                            d.callback(new InputActionEventData { actionName = pair.Key });
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        private static bool Fires(InputActionEventType type, float now, float before)
        {
            switch (type)
            {
                case InputActionEventType.ButtonJustPressed:
                case InputActionEventType.AxisJustPositive:
                    return now > 0f && before <= 0f;
                case InputActionEventType.ButtonPressed:
                case InputActionEventType.AxisRawPositive:
                    return now > 0f;
                case InputActionEventType.AxisActiveOrJustInactive:
                    return now != 0f || before != 0f;
                default:
                    return now != before;
            }
        }

        public class ControllerHelper
        {
            private readonly List<Controller> assigned = new List<Controller>();

            public bool excludeFromControllerAutoAssignment;
            public readonly MapHelper maps = new MapHelper();

            public IList<Controller> Controllers => assigned;

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (removeFromOtherPlayers)
                {
                    ReInput.controllers.RemoveControllerFromAllPlayers(controller, true);
                }
                if (!assigned.Contains(controller))
                {
                    assigned.Add(controller);
                }
            }

            internal void RemoveController(Controller controller)
            {
                assigned.Remove(controller);
            }

            public class MapHelper
            {
                public readonly ControllerMapEnabler mapEnabler = new ControllerMapEnabler();

                // The Rewired configuration, set by the host: the map category whose maps bind each action.
                public readonly Dictionary<string, string> actionCategories = new Dictionary<string, string>();

                // An action of no category reads always.
                internal bool Enabled(string action) => !actionCategories.TryGetValue(action, out string category) || mapEnabler.Enables(category);
            }
        }
    }
}
