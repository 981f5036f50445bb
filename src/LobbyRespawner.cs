/*
 * While enabled, respawns any tank in the shared tank list as soon as it dies. It hooks each
 * tank's death event, both for tanks already in the list when enabled and for tanks added later.
 * It unhooks them on removal or when disabled.
 */
using UnityEngine;

public class LobbyRespawner : MonoBehaviour
{
    [SerializeField]
    private TankPropertiesList tanks;

    private void ListenToNewTank(TankPropertiesContent tank)
    {
        tank.Tank.GetComponent<TankBehaviour>().OnTankDeath += RespawnTank;
    }

    private void RemoveTankListeners(TankPropertiesContent tank)
    {
        tank.Tank.GetComponent<TankBehaviour>().OnTankDeath -= RespawnTank;
    }

    private void OnEnable()
    {
        tanks.OnTankAdded += ListenToNewTank;
        tanks.OnTankRemoved += RemoveTankListeners;

        foreach (TankPropertiesContent tank in tanks.Variable)
        {
            if (tank.Tank != null)
            {
                tank.Tank.OnTankDeath += RespawnTank;
            }
        }
    }

    /// <summary>
    /// Tanks are unhooked before the list events, and entries with no tank are skipped.
    /// </summary>
    private void OnDisable()
    {
        foreach (TankPropertiesContent tank in tanks.Variable)
        {
            if (tank != null && tank.Tank != null)
            {
                tank.Tank.OnTankDeath -= RespawnTank;
            }
        }

        tanks.OnTankAdded -= ListenToNewTank;
        tanks.OnTankRemoved -= RemoveTankListeners;
    }

    private void RespawnTank(TankBehaviour tank)
    {
        // Respawning is left entirely to the tank itself.
        tank.InvokeRespawnTank();
    }
}
