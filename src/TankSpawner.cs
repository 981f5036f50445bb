/*
 * Spawns and removes tanks for local players and AI, as a Bolt global event listener whose state
 * sits in static fields. Initialize must run first: it loads the tank list asset, clears the
 * lookups and subscribes to the list's add and remove events, which keep tanksDict in step with
 * the list. New tanks come from the network player registry; removal goes through RemoveTank,
 * which also closes gaps in spawning order. In lobbies or the editor, Update turns a button press
 * into a join and a held leave button into a removal.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Tanknarok.Network;


// Deze class regelt het spawnen en despawnen van tanks
public class TankSpawner : Bolt.GlobalEventListener
{
    /// <summary>
    /// Loaded in Initialize; static, so every TankSpawner instance shares the same list and its
    /// event subscriptions.
    /// </summary>
    private static TankPropertiesList tanks;

    /// <summary>
    /// Maps a Rewired player to its tank; Update uses it to tell joined players from players who
    /// may still join.
    /// </summary>
    public static Dictionary<Player, TankBehaviour> localPlayersHasTank = new Dictionary<Player, TankBehaviour>();
    public static List<TankBehaviour> NPCTanks = new List<TankBehaviour>();
    /// <summary>
    /// Filled only by OnTankAdded, so its count is what CheckIfTankListFull compares against
    /// maxPlayerCount.
    /// </summary>
    private static Dictionary<Players, TankBehaviour> tanksDict = new Dictionary<Players, TankBehaviour>();
    /// <summary>
    /// Seconds the leave button has been held, indexed by Rewired player index in Update.
    /// </summary>
    private static float[] addRemoveTimers = new float[4];
    /// <summary>
    /// How long, in seconds, the leave button must be held before Update removes the player's tank;
    /// also the divisor for the vibration strength.
    /// </summary>
    [SerializeField] static float timeBeforeJoin = 1f;
    private bool initialized = false;
    public static int maxPlayerCount = 4;

    public TankPropertiesList TankList { get { return tanks; } }
    public static bool NPCsActive
    {
        get
        {
            return NPCTanks.Count > 0;
        }
    }

    public static System.Action<float> OnPlayerTryingToJoin;

    /// <summary>
    /// The initialized flag lets Update run only after this call; the dictionaries are cleared
    /// before subscribing so entries left in the static fields by an earlier session are dropped.
    /// </summary>
    public void Initialize()
    {
        initialized = true;
        tanks = Resources.Load<TankPropertiesList>("ScriptableObjects/Tanks/TankPropertiesList");

        ClearDictionaries();

        tanks.Clean();

        tanks.OnTankAdded += OnTankAdded;
        tanks.OnTankRemoved += OnTankRemoved;
    }

    /// <summary>
    /// Unsubscribes from the shared static list so that a destroyed spawner no longer receives its
    /// add and remove events.
    /// </summary>
    void OnDestroy()
    {
        tanks.OnTankAdded -= OnTankAdded;
        tanks.OnTankRemoved -= OnTankRemoved;
    }

    private static void ClearDictionaries()
    {
        localPlayersHasTank.Clear();
        tanksDict.Clear();
    }

    /// <summary>
    /// In single player exactly one tank is spawned, for controller 0; other players join later
    /// through Update.
    /// </summary>
    public override void BoltStartDone()
    {
        if (BoltNetwork.IsSinglePlayer)
        {
            for (int i = 0; i < 1; i++)
            {
                SpawnTanks(i);
            }
        }

    }

    /// <summary>
    /// Full means tanksDict already holds maxPlayerCount entries; with the default 4, a fifth spawn
    /// request is refused.
    /// </summary>
    static private bool CheckIfTankListFull()
    {
        if (tanksDict.Count >= maxPlayerCount)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
            {
                Debug.Log("No room for more players - current: " + tanksDict.Count);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The waiting player is registered whenever there is room, but a tank is only created and
    /// bound to the controller here in single player.
    /// </summary>
    public static void SpawnTanks(int controllerID)
    {
        if (CheckIfTankListFull())
        {
            return;
        }

        InputManager.AddWaitingPlayer(controllerID);

        if (BoltNetwork.IsSinglePlayer)
        {
            TankBehaviour newTank =
                NetworkPlayerObjectRegistry.CreateServerPlayer().Spawn(PlayerType.LOCAL)
                    .GetComponent<TankBehaviour>();

            AddLocalPlayer(controllerID, newTank);
        }

    }

    public void DebugSpawnNPCTank()
    {
        SpawnNPCTank();
    }

    public void DebugRemoveNPCTank()
    {
        RemoveNPCTank();
    }

    /// <summary>
    /// Returns false without spawning when the tank list is full; otherwise the new AI tank is
    /// appended to NPCTanks.
    /// </summary>
    public static bool SpawnNPCTank()
    {
        if (CheckIfTankListFull())
        {
            return false;
        }

        TankBehaviour newTank =
                NetworkPlayerObjectRegistry.CreateServerPlayer().Spawn(PlayerType.AI)
                    .GetComponent<TankBehaviour>();

        NPCTanks.Add(newTank);
        return true;
    }

    /// <summary>
    /// Removes the most recently added NPC tank, last in first out: it is removed from the
    /// registry, then from the list, then its object is destroyed across the network. Returns false
    /// when no NPC exists.
    /// </summary>
    public static bool RemoveNPCTank()
    {
        if (NPCTanks.Count > 0)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
            {
                Debug.Log("On Remove NPCTANK");
            }
            NetworkPlayerObjectRegistry.RemovePlayer(NPCTanks[NPCTanks.Count - 1].Player);
            GameObject go = NPCTanks[NPCTanks.Count - 1].gameObject;
            NPCTanks.RemoveAt(NPCTanks.Count - 1);
            BoltNetwork.Destroy(go);

            return true;
        }
        return false;
    }

    public static void DebugSpawnTanks()
    {
        if (BoltNetwork.IsSinglePlayer)
        {
            SpawnTanks(InputManager.GetAvailableRewiredPlayer());
        }
    }

    /// <summary>
    /// Removes the tank of the last entry in the list's local players, in single player only.
    /// </summary>
    public void DebugDespawnTanks()
    {
        if (BoltNetwork.IsSinglePlayer)
        {
            int count = tanks.LocalPlayers.Count;
            if (count > 0)
            {
                RemoveTank(tanks.GetTank(tanks.LocalPlayers[count - 1]));
            }
        }
    }

    /// <summary>
    /// Binds the controller's Rewired player to the tank's input; Dictionary.Add throws if that
    /// Rewired player already has a tank.
    /// </summary>
    static private void AddLocalPlayer(int controllerID, TankBehaviour tank)
    {
        Player player = ReInput.players.GetPlayer(controllerID);
        tank.TankProperties.TankInput.RewiredPlayer = player;
        localPlayersHasTank.Add(player, tank);
    }

    /// <summary>
    /// Dictionary.Add throws when a tank with the same Player value is added twice.
    /// </summary>
    void OnTankAdded(TankPropertiesContent tank)
    {
        tanksDict.Add(tank.Player, tank.Tank);
    }

    void OnTankRemoved(TankPropertiesContent tank)
    {
        RemoveTank(tank);
    }

    /// <summary>
    /// Health is applied only when it is not -1; -1 leaves the tank's current health untouched.
    /// </summary>
    public void InitializeTank(TankBehaviour tank, int rewiredPlayer = 99, int health = -1, string colorKey = "undefined")
    {
        if (health != -1)
        {
            tank.TankProperties.Health = health;
        }
    }

    /// <summary>
    /// Tanks not in tanksDict are ignored, so a second removal of the same tank does nothing.
    /// </summary>
    public void RemoveTank(TankPropertiesContent tank)
    {
        if (!tanksDict.ContainsKey(tank.Player))
        {
            return;
        }

        if (BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer)
        {
            NetworkPlayerObjectRegistry.RemovePlayer(tank.Player);
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
        {
            Debug.Log("<color=red>REMOVE TANK</color>");
        }

        // Read before the tank is destroyed, so the orders above it can still be shifted down
        // afterwards.
        int spawningOrder = tank.Tank.spawningOrder;

        tanksDict.Remove(tank.Player);

        // Local tanks are unmapped by their Rewired player; AI tanks leave NPCTanks only when they
        // are listed there.
        if (tank.TankInput.PlayerType == PlayerType.LOCAL)
        {
            localPlayersHasTank.Remove(tank.TankInput.RewiredPlayer);
        }
        else
        {
            if (tank.TankInput.PlayerType == PlayerType.AI && NPCTanks.Contains(tank.Tank))
            {
                NPCTanks.Remove(tank.Tank);
            }
        }

        Destroy(tank.Tank.gameObject);

        UpdateSpawningOrders(spawningOrder);
    }

    /// <summary>
    /// Closes the gap left by a removed tank: with orders 0, 1, 2, 3 and order 1 removed, tanks at
    /// 2 and 3 become 1 and 2. On the server the entity's attach token is decremented as well, so
    /// the two values stay equal.
    /// </summary>
    public void UpdateSpawningOrders(int spawningOrder)
    {
        foreach (TankPropertiesContent tank in tanks.Variable)
        {
            if (tank.Tank.spawningOrder > spawningOrder)
            {
                tank.Tank.spawningOrder--;

                if (BoltNetwork.IsServer)
                {
                    ((ProtocolTokens.TankSettings)tank.Tank.GetComponent<BoltEntity>().AttachToken).spawningOrder--;
                }
            }
        }
    }

    /// <summary>
    /// Resets every tank for a new level, with the SLIPPERY driving style on the Ice theme and
    /// NORMAL on all others.
    /// </summary>
    public void BaseRespawnTanksOnNewLevel()
    {
        for (int i = 0; i < tanks.Variable.Count; i++)
        {
            TankPropertiesContent tank = tanks.Variable[i];

            if (LevelManager.ActiveTheme == Theme.Ice)
            {
                tank.Tank.BaseResetTank(TankBehaviour.DrivingStyle.SLIPPERY);

                continue;
            }

            // Set default driving style
            tank.Tank.BaseResetTank(TankBehaviour.DrivingStyle.NORMAL);
        }
    }

    public void RespawnTanksOnNewLevel()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
        {
            Debug.Log("<color=green>Respawn Tanks on new level</color>");
        }

        float respawnDelayBetweenEachTank = GameManager.GetRespawnDelay();

        for (int i = 0; i < tanks.Variable.Count; i++)
        {
            TankPropertiesContent tank = tanks.Variable[i];

            // Staggers the respawns by list position: with a delay of 0.5, tanks at index 0, 1 and
            // 2 reset after 0, 0.5 and 1 seconds.
            float respawnDelay = respawnDelayBetweenEachTank * i;

            if (LevelManager.ActiveTheme == Theme.Ice)
            {
                tank.Tank.ResetTank(respawnDelay);

                continue;
            }

            tank.Tank.ResetTank(respawnDelay);
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
        {
            Debug.Log("<color=green>Respawn Tanks on new level DONE</color>");
        }
    }

    /// <summary>
    /// Nothing is processed until Initialize has run and both InitBolt and BoltNetwork report
    /// running.
    /// </summary>
    private void Update()
    {
        if (!initialized)
        {
            return;
        }

        if (!InitBolt.Running)
        {
            return;
        }

        if (!BoltNetwork.IsRunning)
        {
            return;
        }

        // Join and leave handling runs only in the editor or in the two lobby themes.
        if (Application.isEditor || LevelManager.ActiveTheme == Theme.WINLOBBY ||LevelManager.ActiveTheme == Theme.MAINLOBBY)
        {
            // Starts at index 1, so Rewired player 0 never joins or leaves through this loop.
            for (int i = 1; i < ReInput.players.playerCount; i++)
            {
                Player player = ReInput.players.GetPlayer(i);

                float addRemoveTimer = addRemoveTimers[i];

                // The timer grows only while a local-network player who already has a tank holds
                // the leave button; any other state resets it to 0.
                if (GameManager.networkState == NetworkState.LOCAL
                    && player.GetButton(RewiredInputStrings.lobbyLeave) && localPlayersHasTank.ContainsKey(player))
                {
                    // Leaves Update entirely, so players after this one are skipped this frame and
                    // this player's timer is not stored.
                    if (!BoltNetwork.IsSinglePlayer)
                    {
                        return;
                    }

                    addRemoveTimer += Time.deltaTime;

                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                    {
                        Debug.Log("AddRemoveTimer");
                    }
                }
                else
                {
                    addRemoveTimer = 0f;
                }

                // Vibration rises with the hold: with timeBeforeJoin at 1, holding for 0.5 seconds
                // gives strength 0.5.
                player.SetVibration(0, addRemoveTimer / timeBeforeJoin);
                // Removal needs the hold to pass the threshold and more than one tank in the list,
                // so the last remaining tank cannot leave this way. The timer is reset afterwards.
                if (addRemoveTimer > timeBeforeJoin && player.GetButton(RewiredInputStrings.lobbyLeave) && tanks.Variable.Count > 1)
                {
                    TankBehaviour tank;
                    if (localPlayersHasTank.TryGetValue(player, out tank))
                    {
                        RemoveTank(tank.TankProperties);
                    }

                    addRemoveTimer = 0;
                }
                else if (BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer && !localPlayersHasTank.ContainsKey(player) && player.GetAnyButtonDown())
                {
                    // Spawning by button press also requires the single-player feature flag and
                    // the local network state.
                    if (!Debug_FeatureSelect.singlePlayer)
                    {
                        return;
                    }
                    if (GameManager.networkState == NetworkState.LOCAL)
                    {
                        addRemoveTimer = 0f;
                        SpawnTanks(i);
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER))
                        {
                            Debug.Log("Spawn tank");
                        }
                    }
                }

                // Written back at the end, since addRemoveTimer is a local copy of the array
                // entry.
                addRemoveTimers[i] = addRemoveTimer;
            }
        }
    }
}
