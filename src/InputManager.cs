/*
 * Assigns Rewired players to local tanks and reacts when a controller is lost. Static state tracks
 * which of Rewired players 0 to 3 are taken: GetRewiredPlayer takes a queued ID or the lowest free
 * one and marks it active, and RemoveTank releases it. Each instance keeps the tank-to-input map
 * that FetchInput uses to block input outside play, and that the disconnect handler searches for
 * the affected tank. The constructor also starts the listener that switches controller map rule
 * sets. Toggling player 1's controller access reassigns all joysticks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

public class InputManager
{

    public static System.Action<int> OnTankControllerDisconnected;
    /// <summary>
    /// Maps each handed-out Player to its ID so RemoveTank can free that ID again.
    /// </summary>
    private static Dictionary<Player, int> rewiredPlayersDict = new Dictionary<Player, int>();
    /// <summary>
    /// IDs reserved for the next GetRewiredPlayer calls, taken first in, first out.
    /// </summary>
    private static Queue<int> waitingLocalPlayers = new Queue<int>();
    /// <summary>
    /// IDs currently held by a tank; GetAvailableRewiredPlayer skips these.
    /// </summary>
    private static List<int> activeRewiredPlayers = new List<int>();

    public static bool allowControllerForPlayer1 = true;

    private static GameState inputManagerState;
    public static GameState InputManagerState { get { return InputManager.inputManagerState; } }

    Dictionary<Players, TankInput> players = new Dictionary<Players, TankInput>();
    InputManagerStateListener stateListener = new InputManagerStateListener();

    public InputManager()
    {
        stateListener.Initialize();
        // The static event holds this manager, so its finalizer never runs while subscribed;
        // Release removes the handler when the GameManager that made it is destroyed.
        ReInput.ControllerDisconnectedEvent += ControllerDisconnected;
    }

    ~InputManager()
    {
        ReInput.ControllerDisconnectedEvent -= ControllerDisconnected;
    }

    public void Release()
    {
        ReInput.ControllerDisconnectedEvent -= ControllerDisconnected;
    }

    public void ClearTanks()
    {
        players.Clear();
    }

    public static void AddWaitingPlayer(int controllerID)
    {
        if (!waitingLocalPlayers.Contains(controllerID))
        {
            waitingLocalPlayers.Enqueue(controllerID);
        }
    }

    public static int AddFirstAvaiablePlayer()
    {
        int newPlayerID = GetAvailableRewiredPlayer();

        // The ID is queued but not marked active until GetRewiredPlayer dequeues it, so a second
        // call before then returns the same ID.
        waitingLocalPlayers.Enqueue(newPlayerID);

        return newPlayerID;
    }

    public static int GetAvailableRewiredPlayer()
    {
        int id = 0;

        // Scans IDs 0 to 3 for the lowest one not active; if all four are active, id stays 0.
        for (int i = 0; i < 4; i++)
        {
            if (activeRewiredPlayers.Contains(i))
            {
                continue;
            }

            id = i;
            break;
        }

        return id;
    }

    public static Player GetRewiredPlayer()
    {
        Player player = null;

        int newPlayerId = 0;

        if (waitingLocalPlayers.Count > 0)
        {
            newPlayerId = waitingLocalPlayers.Dequeue();
        }
        else
        {
            newPlayerId = GetAvailableRewiredPlayer();
        }

        player = ReInput.players.GetPlayer(newPlayerId);
        // Dictionary.Add throws if this Player is already registered, so each Player must be
        // released through RemoveTank before it is handed out again.
        rewiredPlayersDict.Add(player, newPlayerId);
        activeRewiredPlayers.Add(newPlayerId);

        return player;
    }

    /// <summary>
    /// Finds the tank whose Rewired player holds the disconnected controller.
    /// </summary>
    public bool ControllerIdHasTank(int controllerID, out Players player)
    {
        player = Players.NONE;
        foreach (var keyValuePair in players)
        {
            // A tank without a Rewired player compares as null and is skipped; the first tank
            // whose player owns a controller with this ID wins.
            if (keyValuePair.Value.RewiredPlayer?.controllers.Controllers.Any(controller => controller.id == controllerID) == true)
            {
                player = keyValuePair.Key;
                return true;
            }
        }

        return false;
    }

    public void AddTank(TankPropertiesContent tank)
    {
        // Add throws if this Players value already has a tank, so ClearTanks or RemoveTank must
        // run first.
        players.Add(tank.Player, tank.Tank.GetComponent<TankInput>());
    }

    public void RemoveTank(TankPropertiesContent tank)
    {
        if (players.ContainsKey(tank.Player))
        {
            players.Remove(tank.Player);
        }

        int id = 0;

        // The Rewired ID is freed even when the tank was not in the map, as long as its player was
        // handed out by GetRewiredPlayer.
        if (tank.TankInput.RewiredPlayer != null)
        {
            if (rewiredPlayersDict.TryGetValue(tank.TankInput.RewiredPlayer, out id))
            {
                rewiredPlayersDict.Remove(tank.TankInput.RewiredPlayer);
                activeRewiredPlayers.Remove(id);
            }
        }
    }

    public void FetchInput()
    {
        // GetKeyDown is true only on the frame a key goes down, so both keys must go down in the
        // same frame.
        if (Debug_FeatureSelect.DebugFeaturesEnabled && Input.GetKeyDown(KeyCode.L) && Input.GetKeyDown(KeyCode.J))
        {
            ToggleAllowControllerForPlayer1(!allowControllerForPlayer1);
        }
        foreach (var player in players.Values)
        {
            // Every tank's input is blocked whenever the game is not in play.
            player.InputStrategy.InputBlock = !GameManager.Playing;
        }
    }

    public static void ToggleAllowControllerForPlayer1(bool toggle)
    {
        allowControllerForPlayer1 = toggle;
        // Player 0 is excluded from auto-assignment when the flag is false.
        ReInput.players.GetPlayer(0).controllers.excludeFromControllerAutoAssignment = !allowControllerForPlayer1;

        ReassignControllers(allowControllerForPlayer1);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT))
        {
            Debug.Log(!allowControllerForPlayer1 ? "Player 1 <color=red>cannot</color> use controller" : "Player 1 <color=green>can</color> use controller");
        }
    }

    private static void ReassignControllers(bool includePlayer1)
    {
        Controller[] joysticks = UnassignAndGetAllControllers();
        // With player 1 included, player i gets joystick i. Without it, offset -1 starts the loop
        // at player 1 and gives player i joystick i-1, e.g. player 1 gets joystick 0. Players
        // beyond the joystick count get none.
        int offset = includePlayer1 ? 0 : -1;

        for (int i = Mathf.Abs(offset); i < ReInput.players.playerCount; i++)
        {
            if (i + offset < joysticks.Length)
            {
                ReInput.players.GetPlayer(i).controllers.AddController(joysticks[i + offset], false);
            }
        }
    }

    private static Controller[] UnassignAndGetAllControllers()
    {
        Controller[] joysticks = ReInput.controllers.GetControllers(ControllerType.Joystick);
        for (int i = 0; i < joysticks.Length; i++)
        {
            // Every joystick is first removed from all players, so ReassignControllers starts with
            // no joystick assigned.
            ReInput.controllers.RemoveControllerFromAllPlayers(joysticks[i], true);
        }

        return joysticks;
    }

    private void ControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT))
        {
            Debug.Log("---Controller Disconnected---");
            Debug.Log("---ID: " + args.controllerId);
            Debug.Log("---Type: " + args.controllerType);
            Debug.Log("---Name: " + args.name);
        }

        // Only a controller held by a tank raises OnTankControllerDisconnected, passing that
        // tank's Players value as an int.
        if (ControllerIdHasTank(args.controllerId, out var player))
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT))
            {
                Debug.Log("Controller " + args.controllerId + " Disconnected. Pause The Game!");
            }
            OnTankControllerDisconnected?.Invoke((int)player);
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT))
            {
                Debug.Log("Controller " + args.controllerId + " Disconnected. No need to pause.");
            }
        }
    }

}
