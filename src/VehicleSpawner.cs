using System;
using UnityEngine;

/// <summary>
/// Sends a vehicle off from this spawn point every spawnInterval seconds. The vehicle prefab moves
/// and removes itself. Clients spawn only when the host tells them to, through
/// Network_VehicleSpawner, which listens to OnVehicleSpawned on the host.
/// </summary>
public class VehicleSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject vehiclePrefab;

    [SerializeField]
    private float spawnInterval = 10;

    public Action OnVehicleSpawned;

    private float timer;

    private void Update()
    {
        if (BoltNetwork.IsClient)
        {
            return;
        }

        timer += Time.deltaTime;
        if (timer >= spawnInterval)
        {
            timer = 0;
            SpawnVehicle();
        }
    }

    public void SpawnVehicle()
    {
        // Parented to the spawner so the vehicle goes with the level when it unloads.
        Instantiate(vehiclePrefab, transform.position, transform.rotation, transform);
        OnVehicleSpawned?.Invoke();
    }
}
