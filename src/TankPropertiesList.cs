using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// ScriptableObject shared by every scene that references it, so the list and the static player
/// lists outlive scene loads until Clean or a domain reload resets them.
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "Tank Properties List", menuName = "Scriptable Object/Special/TankPropertiesList", order = 1)]
public class TankPropertiesList : ScriptableObject
{
    /// <summary> 
    /// Ordered list of all current active tanks 
    /// </summary>
    [SerializeField] private List<TankPropertiesContent> variable = new List<TankPropertiesContent>();

    public System.Action<TankPropertiesContent> OnTankAdded;
    public System.Action<TankPropertiesContent> OnLocalTankAdded;
    public System.Action<TankPropertiesContent> OnNPCTankAdded;
    public System.Action<TankPropertiesContent> OnTankRemoved;
    public System.Action<TankPropertiesContent> OnLocalTankRemoved;
    public System.Action<TankPropertiesContent> OnNPCTankRemoved;
    /// <summary>
    /// Static Count is shared across all instances of this asset; count mirrors it so the value
    /// shows in the Inspector.
    /// </summary>
    public static int Count = 0;
    public int count;
    /// <summary> Holds all current active players </summary>
    private static List<Players> currentPlayers = new List<Players>();
    /// <summary> Holds all current active local players </summary>
    private static List<Players> localPlayers = new List<Players>();
    /// <summary> Holds all current active Npc tanks </summary>
    private static List<Players> npcTanks = new List<Players>();
    /// <summary> Tanks and the Players that are waiting to be added to the tank list </summary>
    private List<TankPropertiesContent> tanksWaitingToBeAdded = new List<TankPropertiesContent>();
    ///The local tanks and the Players that are waiting to be added to the local player list
    private List<TankPropertiesContent> localTanksWaitingToBeAdded = new List<TankPropertiesContent>();

    public List<Players> CurrentPlayers
    {
        get
        {
            return currentPlayers;
        }
    }
    public List<Players> LocalPlayers
    {
        get
        {
            return localPlayers;
        }
    }
    public List<Players> NPCTanks
    {
        get
        {
            return npcTanks;
        }
    }
    /// <summary>
    /// Replacing the list does not unsubscribe OnDestroyed handlers or update the static player
    /// lists.
    /// </summary>
    public List<TankPropertiesContent> Variable
    {
        get
        {
            return variable;
        }
        set
        {
            variable = value;
        }
    }
    #region Legacy

    public TankPropertiesContent GetTank(Players player)
    {
        foreach (TankPropertiesContent tank in variable)
        {
            if (tank.Player == player)
            {
                return tank;
            }
        }
        return null;
    }
    public TankPropertiesContent GetTank(Rewired.Player rewiredPlayer)
    {
        foreach (TankPropertiesContent tank in variable)
        {
            if (tank.TankInput.RewiredPlayer == rewiredPlayer)
            {
                return tank;
            }
        }
        return null;
    }
    #endregion

    /// <summary> Returns a random tank in the list </summary>
    /// <returns></returns>
    public TankPropertiesContent GetRandomTank()
    {
        // Throws ArgumentOutOfRangeException when the list is empty, since Range(0, 0) returns 0.
        return variable[UnityEngine.Random.Range(0, variable.Count)];
    }

    /// <summary> Adds a tank to the list and sorts it </summary>
    /// <param name="tank"></param>
    public void AddTank(TankPropertiesContent tank)
    {
        // A slot can hold only one tank; a second tank for the same player is queued and added
        // once the first is removed.
        if (GetTank(tank.Player) != null)
        {
            tanksWaitingToBeAdded.Add(tank);
            return;
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            {
                UnityEngine.Debug.Log(tank.Player + " added to Tank List");
            }
            Count++;
            count = Count;
            // Subscribing here means a destroyed tank removes itself through OnTankDestroyed.
            tank.Tank.OnDestroyed += OnTankDestroyed;
            variable.Add(tank);
            currentPlayers.Add(tank.Player);
            // Keeps the list ordered by player slot, e.g. PLAYER1 before PLAYER3, whatever order
            // tanks joined in; the sort builds a new list, so references taken earlier go stale.
            variable = variable.OrderBy(x => (int)x.Player).ToList();
            currentPlayers.Sort();

            // Fired after sorting and registration so listeners see the tank already in the list.
            if (OnTankAdded != null)
            {
                OnTankAdded(tank);
            }
        }
    }
    #region removes

    /// <summary> This function removes a tank and invokes events appropriately </summary>
    /// <param name="tank"></param>
    public void RemoveTank(TankPropertiesContent tank)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER)) UnityEngine.Debug.Log("<color=red>TankList.RemoveTank( " + tank.Player.ToString() + ")</color>");
        // A tank that is not listed (already removed) changes nothing and raises no events.
        if (!variable.Remove(tank))
        {
            return;
        }
        Count--;
        count = Count;
        tank.Tank.OnDestroyed -= OnTankDestroyed;
        currentPlayers.Remove(tank.Player);
        if (localPlayers.Contains(tank.Player))

        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER)) UnityEngine.Debug.Log("<color=red>OnLocalTankRemoved</color>");
            localPlayers.Remove(tank.Player);
            if (OnLocalTankRemoved != null)
            {
                OnLocalTankRemoved(tank);
            }
        }
        if (npcTanks.Contains(tank.Player))
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER)) UnityEngine.Debug.Log("<color=red>OnBotTankRemoved</color>");
            npcTanks.Remove(tank.Player);
            if (OnNPCTankRemoved != null)
            {
                OnNPCTankRemoved(tank);
            }
        }
        if (OnTankRemoved != null)
        {
            OnTankRemoved(tank);
        }
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER)) UnityEngine.Debug.Log("<color=red>TankList.RemoveTank( " + tank.Player.ToString() + ") !!DONE!! </color>");
        // Runs last, after all removal events, so a queued tank for the freed slot is added and
        // announced after the old one's removal.
        CheckForWaitingTanks();
    }
    /// <summary> Checks if there are any tanks waiting to be added </summary>
    private void CheckForWaitingTanks()
    {
        // Walks backwards so RemoveAt does not shift the entries still to visit.
        for (int i = tanksWaitingToBeAdded.Count - 1; i >= 0; i--)
        {
            if (GetTank(tanksWaitingToBeAdded[i].Player) == null)
            {
                // AddTank may re-queue nothing here because the slot was just checked as free.
                AddTank(tanksWaitingToBeAdded[i]);
                tanksWaitingToBeAdded.RemoveAt(i);
            }
        }

        for (int i = localTanksWaitingToBeAdded.Count - 1; i >= 0; i--)
        {
            if (!localPlayers.Contains(localTanksWaitingToBeAdded[i].Player))
            {
                AddLocalTank(localTanksWaitingToBeAdded[i]);
                localTanksWaitingToBeAdded.RemoveAt(i);
            }
        }
    }
    #endregion

    /// <summary> Adds a local tank to the local player list </summary>
    /// <param name="tank">Tank to add</param>
    public void AddLocalTank(TankPropertiesContent tank)
    {
        // A player slot can be local only once; a duplicate waits in localTanksWaitingToBeAdded.
        if (localPlayers.Contains(tank.Player))
        {
            localTanksWaitingToBeAdded.Add(tank);
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.TANKSPAWNER)) UnityEngine.Debug.Log("Adding Tank to local waiting list");
            return;
        }
        localPlayers.Add(tank.Player);

        if (OnLocalTankAdded != null)
        {
            OnLocalTankAdded(tank);
        }
    }

    /// <summary> Add a bot tank to the player list </summary>
    /// <param name="tank">Tank to add</param>
    public void AddNPCTank(TankPropertiesContent tank)
    {
        // No duplicate check, so adding the same NPC twice leaves two entries for that player.
        npcTanks.Add(tank.Player);

        if (OnNPCTankAdded != null)
        {
            OnNPCTankAdded(tank);
        }
    }
    /// <summary> Checks if a player is a local tank or an NPC tank </summary>
    /// <param name="player">Player to check</param>
    /// <returns></returns>
    public static bool IsPlayerOrNpcLocalTank(Players player)
    {
        bool localPlayer = localPlayers.Contains(player);
        bool npcTank = npcTanks.Contains(player);
        if (localPlayer || npcTank)
        {
            return true;
        }
        else return false;
    }
    /// <summary> Checks if a player is a local tank </summary>
    /// <param name="player">Player to check</param>
    /// <returns></returns>
    public static bool IsPlayerLocalTank(Players player)
    {
        if (localPlayers.Contains(player))
        {
            return true;
        }
        else return false;
    }

    private void OnTankDestroyed(TankBehaviour tank)
    {
        // Triggered by the OnDestroyed subscription made in AddTank.
        RemoveTank(tank.TankProperties);
    }
    /// <summary> Calculates how many tanks are alive </summary>
    public int NumberOfTanksAlive()
    {
        int aliveTanks = 0;
        foreach (TankPropertiesContent content in variable)
        {
            // Null entries are skipped rather than counted or thrown on.
            if (content != null)
            {
                if (content.Health > 0)
                {
                    aliveTanks++;
                }
            }
        }
        return aliveTanks;
    }
    /// <summary> Finds the first available tank slot </summary>
    /// <returns>The available tank slot</returns>
    public static Players GetAvailablePlayerSlot()
    {
        // Only the first four slots are checked; returns NONE when all four are taken, e.g.
        // PLAYER1 to PLAYER4 joined.
        for (Players player = Players.PLAYER1; (int)player < 4; player++)
        {
            if (!currentPlayers.Contains(player))
            {
                return player;
            }
        }
        return Players.NONE;
    }
    /// <summary> Calculates how many tanks are alive, exclude one tank </summary>
    /// <param name="tankToExclude">The tank to exclude</param>
    /// <returns>The number of alive tanks exluding the one tank</returns>
    public int NumberOfTanksAliveExclude(TankPropertiesContent tankToExclude, out List<TankPropertiesContent> aliveTanks)
    {
        aliveTanks = new List<TankPropertiesContent>();
        int aliveTankCount = 0;
        foreach (TankPropertiesContent content in variable)
        {
            if (content != tankToExclude)
            {
                // Unlike NumberOfTanksAlive, null entries are not skipped here and would throw.
                if (content.Health > 0)
                {
                    aliveTankCount++;
                    aliveTanks.Add(content);
                }
            }
        }
        return aliveTankCount;
    }
    /// <summary> Checks if there is one tank remaining </summary>
    /// <param name="tankRemaining">Out parameter, the remaining tank (null if there are more)</param>
    /// <returns>True if there is one tank remaining</returns>
    public bool OneTankRemaining(out TankPropertiesContent tankRemaining)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
        {
            Debug.Log("---Checking if only 1 tank remaning  -  Tank count: " + variable.Count);
        }
        tankRemaining = null;
        foreach (TankPropertiesContent content in variable)
        {
            if (content != null)
            {
                if (content.Health > 0)
                {
                    // Stops at the second living tank found, so the result is false as soon as two
                    // are alive.
                    if (tankRemaining != null)
                    {
                        tankRemaining = null;
                        return false;
                    }
                    tankRemaining = content;
                }
            }
        }
        // False both when none and when several tanks are alive; tankRemaining is null in both
        // cases.
        return tankRemaining != null;
    }

    /// <summary>
    /// Resets the list and the counts only; static player lists, waiting lists and OnDestroyed
    /// subscriptions are left as they are.
    /// </summary>
    public void Clean()
    {
        variable.Clear();
        Count = 0;
        count = Count;
    }
}
