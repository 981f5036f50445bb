using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a bot knows about the other tanks: one TargetInfo per player and the players sorted by
/// ascending distance. The bot refreshes it with UpdateBehaviour (once every 120 frames), so
/// distances, velocities and line of sight are as old as the last refresh; target positions are
/// read live through the transform.
/// </summary>
public class NPCTank_TargetCollection
{
    public class TargetInfo
    {
        public bool alive;
        public Transform target;
        public Vector3 targetVelocity;
        public float distanceToTarget;
        public bool clearViewToTarget;
    }

    public List<Players> playersSortedByDistance = new List<Players>();
    public Dictionary<Players, TargetInfo> targets = new Dictionary<Players, TargetInfo>();

    private TankInput tankInput;
    private TankPropertiesList tanks;

    public NPCTank_TargetCollection(TankInput tankInput)
    {
        this.tankInput = tankInput;
        tanks = Resources.Load<TankPropertiesList>("ScriptableObjects/Tanks/TankPropertiesList");
        UpdateBehaviour();
    }

    /// <summary>
    /// Rebuilds the entries from the tank list, leaving out the bot itself. Entries are reused, so
    /// a TargetInfo held by a caller stays current.
    /// </summary>
    public void UpdateBehaviour()
    {
        Vector3 position = tankInput.transform.position;
        playersSortedByDistance.Clear();
        // A player whose tank has left keeps its entry, marked not alive.
        foreach (TargetInfo info in targets.Values)
        {
            info.alive = false;
        }

        foreach (TankPropertiesContent tank in tanks.Variable)
        {
            if (tank.Tank == null || tank.Tank == tankInput.TankBehaviour)
            {
                continue;
            }

            if (!targets.TryGetValue(tank.Player, out TargetInfo info))
            {
                info = new TargetInfo();
                targets.Add(tank.Player, info);
            }

            Vector3 toTarget = tank.Tank.transform.position - position;
            info.target = tank.Tank.transform;
            info.alive = tank.Tank.gameObject.activeInHierarchy && !tank.Tank.IsActorDead();
            info.targetVelocity = tank.Tank.currentVelocity;
            info.distanceToTarget = toTarget.magnitude;
            info.clearViewToTarget = !Physics.Raycast(position, toTarget.normalized, toTarget.magnitude, 1 << TagsAndLayersUtil.blockerLayer);
            playersSortedByDistance.Add(tank.Player);
        }

        playersSortedByDistance.Sort((a, b) => targets[a].distanceToTarget.CompareTo(targets[b].distanceToTarget));
    }

    public bool GetTargetNonAlloc(Players player, out TargetInfo targetInfo)
    {
        return targets.TryGetValue(player, out targetInfo);
    }
}
