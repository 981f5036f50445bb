/*
 * Collects and shares each player's ping. When running as the online server, it keeps a connection
 * per player slot in step with tanks added to and removed from the tank list. Every
 * updateFrequencySec seconds it samples those connections and broadcasts the four values to all
 * clients. Clients overwrite the static array from that event. Any code can then read a value
 * through GetPlayerPing.
 */
using Bolt;
using Tanknarok.Network;
using UnityEngine;

public class Network_PingOverview : GlobalEventListener
{
    /// <summary>
    /// Indexed by the Players value cast to int, so only slots 0 to 3 fit.
    /// </summary>
    private BoltConnection[] playerConnections = new BoltConnection[4];
    private static float[] playerPing = new float[4];

    [SerializeField]
    private TankPropertiesList tankList;

    /// <summary>
    /// The first refresh therefore comes 5 seconds after start, whatever updateFrequencySec is set
    /// to.
    /// </summary>
    private float timer = 5f;
    [SerializeField]
    private float updateFrequencySec = 5f;

    public override bool PersistBetweenStartupAndShutdown() { return true; }

    private void Start() {
        tankList.OnTankAdded += OnTankAdded;
        tankList.OnTankRemoved += OnTankRemoved;
    }

    private void OnDestroy() {
        tankList.OnTankAdded -= OnTankAdded;
        tankList.OnTankRemoved -= OnTankRemoved;
    }

    private void OnTankAdded(TankPropertiesContent tank) {
        if (InitBolt.boltState == InitBolt.BoltState.RunningOnlineServer) {
            if (tank.TankInput.PlayerType == PlayerType.ONLINE || tank.TankInput.PlayerType == PlayerType.LOCAL) {
                // A null controller is not final, because RefreshPing retries the slot through the
                // registry.
                playerConnections[(int)tank.Player] = tank.Tank.GetComponent<BoltEntity>().Controller;
            }
        }
    }

    private void OnTankRemoved(TankPropertiesContent tank) {
        if (InitBolt.boltState == InitBolt.BoltState.RunningOnlineServer) {
            if (tank.TankInput.PlayerType == PlayerType.ONLINE || tank.TankInput.PlayerType == PlayerType.LOCAL) {
                playerConnections[(int)tank.Player] = null;
                playerPing[(int)tank.Player] = 0;
            }
        }
    }

    private void Update() {
        if (InitBolt.boltState == InitBolt.BoltState.RunningOnlineServer) {
            if (timer > 0) {
                // Clamping to zero makes the equality test below reliable: with timer 0.01 and
                // deltaTime 0.016, the timer becomes 0, resets and refreshes. If
                // updateFrequencySec is zero or less, the timer never counts again.
                timer = Mathf.Max(timer - Time.deltaTime, 0f);
                if (timer == 0f) {
                    timer = updateFrequencySec;
                    RefreshPing();
                }
            }
        }
    }

    private void RefreshPing() {
        foreach (TankPropertiesContent tank in tankList.Variable) {
            int playerIndex = (int)tank.Player;
            if (playerConnections[playerIndex] != null) {
                // PingNetwork is scaled by 1000 and rounded, so 0.0834 becomes 83.
                playerPing[playerIndex] = Mathf.RoundToInt(playerConnections[playerIndex].PingNetwork * 1000f);
            } else {
                playerConnections[playerIndex] = NetworkPlayerObjectRegistry.GetNetworkPlayerConnection(tank.Player);
                if (playerConnections[playerIndex] != null) {
                    playerPing[playerIndex] = Mathf.RoundToInt(playerConnections[playerIndex].PingNetwork * 1000f);
                } else {
                    playerPing[playerIndex] = 0f;
                }
            }
        }

        SendInfoToClients();
    }

    private void SendInfoToClients() {
        // Sent only to clients; the server's own array already holds these values.
        PingOverviewEvent evnt = PingOverviewEvent.Create(GlobalTargets.AllClients);
        evnt.PingPlayer1 = playerPing[0];
        evnt.PingPlayer2 = playerPing[1];
        evnt.PingPlayer3 = playerPing[2];
        evnt.PingPlayer4 = playerPing[3];
        evnt.Send();
    }

    public override void OnEvent(PingOverviewEvent evnt) {
        playerPing[0] = evnt.PingPlayer1;
        playerPing[1] = evnt.PingPlayer2;
        playerPing[2] = evnt.PingPlayer3;
        playerPing[3] = evnt.PingPlayer4;
    }

    public static float GetPlayerPing(Players player) {
        return playerPing[(int)player];
    }
}
