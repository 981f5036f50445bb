// Stand-in for Rewired: four players whose actions the host presses, releases and sets; pads the host plugs in and out; rule sets switch map categories.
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
            // The pads the host can plug in, by the hardware type their maps report.
            private static readonly Dictionary<string, Guid> kinds = new Dictionary<string, Guid>
            {
                { "XboxOne", new Guid("19002688-7406-4f4a-8340-8d25335406c8") },
                { "PS4", new Guid("71dfe6c8-9e81-428f-a58e-c7e664b7fbed") }
            };

            private readonly List<Controller> connected = new List<Controller>();
            private int joysticks;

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

            // Host: plugs in a pad of the kind named (XboxOne, PS4; any other name is a pad of no known type) and
            // gives it to the player.
            public Controller Plug(Player player, string kind)
            {
                kinds.TryGetValue(kind, out Guid hardware);
                Controller pad = new Controller(joysticks++, ControllerType.Joystick, kind, hardware);
                Connect(pad);
                player.controllers.AddController(pad, true);
                return pad;
            }

            // Host: unplugs the pad last given to the player, the one its input comes from.
            public void Unplug(Player player)
            {
                if (player.controllers.Controllers.Count > 0)
                {
                    Disconnect(player.controllers.Controllers[player.controllers.Controllers.Count - 1]);
                }
            }

            // Host: unplugs a controller; ControllerDisconnectedEvent is raised while the players still hold it,
            // then it leaves them.
            public void Disconnect(Controller controller)
            {
                connected.Remove(controller);
                ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(controller));
                RemoveControllerFromAllPlayers(controller, true);
            }
        }
    }

    public class Controller
    {
        public readonly int id;
        public readonly ControllerType type;
        public readonly string name;
        internal readonly JoystickMap map;

        public Controller(int id, ControllerType type, string name, Guid hardwareTypeGuid = default)
        {
            this.id = id;
            this.type = type;
            this.name = name;
            map = new JoystickMap { hardwareGuid = hardwareTypeGuid };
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
        private HashSet<string> enabledCategories;

        // Switches on the maps of the categories the enabled rule sets name, and every other map off.
        public void Apply()
        {
            enabledCategories = new HashSet<string>();
            foreach (RuleSet ruleSet in ruleSets)
            {
                if (ruleSet.enabled)
                {
                    enabledCategories.UnionWith(ruleSet.categories);
                }
            }
        }

        // Before the first Apply every map is on.
        internal bool Enables(string category) => enabledCategories == null || enabledCategories.Contains(category);

        public class RuleSet
        {
            public bool enabled;

            // The Rewired configuration, set by the host: the map categories this rule set switches on.
            public readonly List<string> categories = new List<string>();
        }
    }

    public interface IControllerTemplate
    {
    }

    public interface IControllerTemplateAxis
    {
    }
}
