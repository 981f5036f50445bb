/*
 * Tracks the lobby ready state of each tank's player slot and decides when everyone is ready. It
 * mirrors the tank list through its add and remove events. Every tank gets a ReadyUpObject keyed
 * by its Players slot, and local tanks are also keyed by their Rewired player so that their
 * ready-up button toggles that object. Changes are announced through OnReadyUpToggle. On the host
 * or offline, CheckAllReady raises OnAllReady once when every tank, or every human plus the NPC
 * tanks, is ready. Enabling the manager clears all ready states and the all-ready latch.
 */
using System;
using System.Collections.Generic;
using RewiredConsts;
using UnityEngine;
using Player = Rewired.Player;

public class ReadyUpManager : MonoBehaviour
{
    // All ready up objects data

    private Dictionary<Player, ReadyUpObject> localReadyUpObjects = new Dictionary<Player, ReadyUpObject>();
    /// <summary>
    /// Rewired players polled each frame for the ready-up button.
    /// </summary>
    private List<Player> rewiredPlayers = new List<Player>();
    /// <summary>
    /// Keyed by player slot; the local entries in localReadyUpObjects point to these same objects.
    /// </summary>
    private Dictionary<Players, ReadyUpObject> allReadyUpObjects = new Dictionary<Players, ReadyUpObject>();

    [SerializeField]
    private TankPropertiesList tanks;
    /// <summary>
    /// Latch that keeps OnAllReady from firing again until ResetAll clears it.
    /// </summary>
    private bool allReady;

    /// <summary>
    /// Arguments are the player slot, the new ready state, and whether the change came from a
    /// network event.
    /// </summary>
    public System.Action<Players, bool, bool> OnReadyUpToggle;
    public System.Action OnAllReady;
    public System.Action<bool> OnManagerActiveToggled;

    public Dictionary<Players, ReadyUpObject> AllPlayerReadyObjects
    {
        get
        {
            return allReadyUpObjects;
        }
    }

    /********* Unity standard methods *************/
    void Start ()
    {
        // Subscribing first and then registering the existing tanks covers tanks added both before
        // and after Start.
        SubscribeToTanksEvents();

        foreach (var tank in tanks.Variable)
        {
            // The global entry must exist first, because LocalTankAdded looks it up by slot and
            // would throw without it.
            GlobalTankAdded(tank);
            if (tanks.LocalPlayers.Contains(tank.Player))
                LocalTankAdded(tank);
        }
    }

    private void OnEnable()
    {
        // On the first enable this runs before Start, when no ready objects exist yet, so only the
        // latch is cleared.
        ResetAll();
        OnManagerActiveToggled?.Invoke(true);
    }

    private void OnDisable()
    {
        OnManagerActiveToggled?.Invoke(false);
    }

    private void ResetAll()
    {
        SetReadyAll(false);
        allReady = false;
    }


    private void SubscribeToTanksEvents()
    {
        tanks.OnTankAdded += GlobalTankAdded;
        tanks.OnTankRemoved += GlobalTankRemoved;
        tanks.OnLocalTankAdded += LocalTankAdded;
        tanks.OnLocalTankRemoved += LocalTankRemoved;
    }

    private void UnsubscribeToTanksEvents()
    {
        tanks.OnTankAdded -= GlobalTankAdded;
        tanks.OnTankRemoved -= GlobalTankRemoved;
        tanks.OnLocalTankAdded -= LocalTankAdded;
        tanks.OnLocalTankRemoved -= LocalTankRemoved;
    }

    private void OnDestroy()
    {
        UnsubscribeToTanksEvents();
    }

    void Update ()
    {
        CheckForReadyToggle();
    }


    /********* Private methods *************/
    // Checks if some player wants to toggle ready
    private void CheckForReadyToggle()
    {
        // In a single-player Bolt session input is ignored unless the single player debug flag is
        // on.
        if (InitBolt.boltState == InitBolt.BoltState.RunningSinglePlayer && !Debug_FeatureSelect.singlePlayer)
            return;

        bool changed = false;
        foreach (Player player in rewiredPlayers)
        {
            if (player.GetButtonDown(RewiredInputStrings.lobbyReadyUp))
            {
                // Set on any press, even from a player with no ready object, so readiness is
                // checked again once after the loop.
                changed = true;

                ReadyUpObject readyUpObject;
                if (localReadyUpObjects.TryGetValue(player, out readyUpObject))
                {
                    ToggleReady(readyUpObject);
                }
            }
        }

        if(changed)
            CheckAllReady();
    }

    // Called from outside the ready up manager
    public void ToggleReady(Players player, bool isReady, bool fromNetworkEvent = false)
    {
        // Unknown slots and requests that match the current state are ignored, so no event is
        // raised and nothing is checked again.
        if (BoltNetwork.IsSinglePlayer && !Debug_FeatureSelect.singlePlayer)
            return;

        ReadyUpObject readyUpObject;
        if (allReadyUpObjects.TryGetValue(player, out readyUpObject))
        {
            if (readyUpObject.Ready != isReady)
            {
                allReadyUpObjects[player].SetReady(isReady);

                // Acces indicators and sound manager
                OnReadyUpToggle?.Invoke(player, isReady, fromNetworkEvent);

                CheckAllReady();
                return;
            }
        }
    }

    // Called from localinput and network
    private void ToggleReady(ReadyUpObject readyUpObject)
    {
        // First change value to toggled state of the readyUpObject
        bool isReady = readyUpObject.ToggleReady();

        // Second Tell indicators to show what the readyupobject was changed to
        OnReadyUpToggle?.Invoke(readyUpObject.Player, isReady, false);
    }

    /// <summary>
    /// Sets the state and raises OnReadyUpToggle even when nothing changes; SetReadyAll goes
    /// through here.
    /// </summary>
    private void SetReady(ReadyUpObject readyUpObject, bool isReady)
    {
        readyUpObject.SetReady(isReady);

        OnReadyUpToggle?.Invoke(readyUpObject.Player, isReady, false);
    }



    /********* Classes ***********/
    public class ReadyUpObject
    {
        private bool ready;
        private Players player = Players.NONE;

        public ReadyUpObject(Players player)
        {
            this.player = player;
        }

        /// <summary>
        /// Returns the new state so the caller can report it.
        /// </summary>
        public bool ToggleReady()
        {
            ready = !ready;
            return ready;
        }

        public void SetReady(bool value)
        {
            ready = value;
        }

        public void Reset()
        {
            ready = false;
        }

        public Players Player
        {
            get
            {
                return player;
            }
        }

        public bool Ready
        {
            get
            {
                return ready;
            }
        }
    }

    private void LocalTankAdded(TankPropertiesContent tank)
    {
        // Shares the slot's ReadyUpObject; Dictionary.Add throws if this Rewired player is already
        // registered.
        localReadyUpObjects.Add(tank.TankInput.RewiredPlayer, allReadyUpObjects[tank.Player]);
        rewiredPlayers.Add(tank.TankInput.RewiredPlayer);
    }

    private void LocalTankRemoved(TankPropertiesContent tank)
    {
        localReadyUpObjects.Remove(tank.TankInput.RewiredPlayer);
        rewiredPlayers.Remove(tank.TankInput.RewiredPlayer);
    }

    private void GlobalTankAdded(TankPropertiesContent tank)
    {
        allReadyUpObjects.Add(tank.Player, new ReadyUpObject(tank.Player));
    }

    private void GlobalTankRemoved(TankPropertiesContent tank)
    {
        // Removing a player who was not ready can leave everyone else ready, so readiness is
        // checked again.
        allReadyUpObjects.Remove(tank.Player);
        CheckAllReady();
    }

    public void CheckAllReady()
    {
        // Only the host or an offline game decides; Bolt clients return here, as does any call
        // while InitBolt is not running.
        if ((BoltNetwork.IsRunning && BoltNetwork.IsClient) || !InitBolt.Running)
            return;

        // A lobby with one tank or none never becomes all ready.
        if (tanks.count <= 1)
            return;

        int isReadyCount = 0;
        foreach (ReadyUpObject readyUpObject in allReadyUpObjects.Values)
        {
            if (readyUpObject.Ready)
            {
                isReadyCount++;
            }
        }
        
        if (!allReady)
        {
            // Example with 4 tanks, 2 of them NPCs: two ready humans give 2 + 2 == 4, so all
            // objects are set ready, each raising a toggle, and OnAllReady follows. With 4 ready
            // humans the first test passes alone and nothing is re-set.
            if (isReadyCount == tanks.count || (isReadyCount + TankSpawner.NPCTanks.Count == tanks.count))
            {
                if(isReadyCount < tanks.count)
                    SetReadyAll(true);

                AllAreReady();
            }
        }
    }

    private void SetReadyAll(bool ready)
    {
        // Raises OnReadyUpToggle for every slot, so the indicators follow.
        foreach (ReadyUpObject readyUpObject in allReadyUpObjects.Values)
        {
            SetReady(readyUpObject, ready);
        }
    }

    private void AllAreReady()
    {
        allReady = true;

        OnAllReady?.Invoke();
    }
    
    public void DebugToggleReady()
    {
        // Marks every slot ready, then runs the normal check, which still needs the host or
        // offline state and more than one tank.
        SetReadyAll(true);

        CheckAllReady();
    }
}
