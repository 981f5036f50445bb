// Stand-in for Rewired: four players whose actions the host presses, releases and sets; controllers kept as set.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard,
        Mouse,
        Joystick
    }

    public static class ReInput
    {
        public static PlayerHelper players = new PlayerHelper();
        public static ControllerHelper controllers = new ControllerHelper();

        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        static ReInput()
        {
            EngineLoop.BeforeUpdate += () => players.NextFrame();
            EngineLoop.Resetting += () =>
            {
                players = new PlayerHelper();
                controllers = new ControllerHelper();
                ControllerDisconnectedEvent = null;
            };
        }

        public class PlayerHelper
        {
            private readonly List<Player> list = new List<Player>();

            internal PlayerHelper()
            {
                for (int i = 0; i < 4; i++)
                {
                    list.Add(new Player(i));
                }
            }

            public int playerCount => list.Count;

            public IList<Player> Players => list;

            public IList<Player> AllPlayers => list;

            public Player GetPlayer(int playerId)
            {
                return playerId >= 0 && playerId < list.Count ? list[playerId] : null;
            }

            internal void NextFrame()
            {
                foreach (Player player in list)
                {
                    player.NextFrame();
                }
            }
        }

        public class ControllerHelper
        {
            private readonly List<Controller> connected = new List<Controller>();

            public bool GetAnyButtonDown()
            {
                foreach (Player player in players.AllPlayers)
                {
                    if (player.GetAnyButtonDown())
                    {
                        return true;
                    }
                }
                return false;
            }

            public Controller[] GetControllers(ControllerType type)
            {
                return connected.FindAll(c => c.type == type).ToArray();
            }

            public void RemoveControllerFromAllPlayers(Controller controller, bool includeSystemPlayer)
            {
                foreach (Player player in players.AllPlayers)
                {
                    player.controllers.RemoveController(controller);
                }
            }

            // Host: plugs a controller in.
            public void Connect(Controller controller)
            {
                connected.Add(controller);
            }

            // Host: unplugs a controller; it leaves every player and ControllerDisconnectedEvent is raised.
            public void Disconnect(Controller controller)
            {
                connected.Remove(controller);
                RemoveControllerFromAllPlayers(controller, true);
                ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(controller));
            }
        }
    }

    public class Controller
    {
        public readonly int id;
        public readonly ControllerType type;
        public readonly string name;

        public Controller(int id, ControllerType type, string name)
        {
            this.id = id;
            this.type = type;
            this.name = name;
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public readonly int controllerId;
        public readonly ControllerType controllerType;
        public readonly string name;

        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            controllerId = controller.id;
            controllerType = controller.type;
            name = controller.name;
        }
    }

    public class ControllerMap
    {
        public Guid hardwareGuid { get; set; }
    }

    public class KeyboardMap : ControllerMap
    {
    }

    public class JoystickMap : ControllerMap
    {
    }

    public class ControllerMapEnabler
    {
        public List<RuleSet> ruleSets = new List<RuleSet>();

        // No controller maps exist here for the rule sets to switch on or off.
        public void Apply()
        {
        }

        public class RuleSet
        {
            public bool enabled;
        }
    }

    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }
}
