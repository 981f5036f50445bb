/*
 * Creates teleport-in and teleport-out effects for one tank and binds them to its respawn and
 * despawn events. Initialize must run before OnDestroy, which uses the tank and effects it stores.
 * The effects are created under this object's parent, as its siblings. On destruction the events
 * are unbound and the teleport-out effect plays once more before its object is destroyed.
 */
using UnityEngine;

public class TankTeleportEffectManager : MonoBehaviour
{
    [Header("Prefabs")]
    [SerializeField] private TankTeleportEffectIn teleportInPrefab;
    [SerializeField] private TankTeleportEffectOut teleportOutPrefab;

    private TankPropertiesContent tank;

    private TankTeleportEffectIn teleportIn;
    private TankTeleportEffectOut teleportOut;

    private System.Action StartTeleportIn;
    private System.Action StartTeleportOut;

    public void Initialize(TankPropertiesContent tank)
    {
        this.tank = tank;

        // Teleport In
        teleportIn = Instantiate(teleportInPrefab, transform.parent);
        teleportIn.Initialize(tank);

        // Teleport Out
        teleportOut = Instantiate(teleportOutPrefab, transform.parent);
        teleportOut.Initialize(tank);

        // The lambdas are kept in fields and created only once, so OnDestroy removes the same
        // delegate instances that were added.
        if (StartTeleportIn == null)
        {
            StartTeleportIn = () =>
            {
                teleportIn.StartTeleport(tank);
            };
        }

        // Events
        tank.Tank.OnRespawnStart += StartTeleportIn;
        // Respawn start begins the teleport-in effect and respawn finish ends it; despawn only
        // starts teleport-out.
        tank.Tank.OnRespawnFinished += teleportIn.EndTeleport;

        if (StartTeleportOut == null)
        {
            StartTeleportOut = () =>
           {
               teleportOut.StartTeleport(tank);
           };
        }

        tank.Tank.OnDespawn += StartTeleportOut;
    }

    /// <summary>
    /// Plays the teleport-out effect one last time, so a destroyed tank still shows it, and
    /// destroys that effect's object after a 2 second delay.
    /// </summary>
    private void OnDestroy()
    {
        tank.Tank.OnRespawnStart -= StartTeleportIn;
        tank.Tank.OnRespawnFinished -= teleportIn.EndTeleport;
        teleportIn.Terminate(tank);

        tank.Tank.OnDespawn -= StartTeleportOut;
        teleportOut.StartTeleport(tank);
        teleportOut.Terminate(tank);
        Destroy(teleportOut.gameObject, 2);
    }
}
