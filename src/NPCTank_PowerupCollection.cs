/*
 * Keeps a per-tank list of powerup spawns and says which spawn holding a powerup is nearest.
 * Spawns are added when PowerupSpawn raises its initialization event, and the list is cleared when
 * a level is instantiated. UpdateBehaviour recomputes each distance from the tank and reorders the
 * list nearest first, so it must run before GetClosestAvailable for the answer to match the tank's
 * current position. Terminate detaches the static event handlers.
 */
using System.Collections.Generic;
using UnityEngine;


public class NPCTank_PowerupCollection
{

    private Transform tankTransform = null;

    /// <summary>
    /// Counts registered spawns, whether or not any of them holds a powerup right now.
    /// </summary>
    public bool PowerupExists => powerupSpawners.Count > 0;

    public List<PowerupInfo> powerupSpawners = new List<PowerupInfo>();

    public NPCTank_PowerupCollection( TankInput tankInput )
    {
        // These are static events, so the handlers keep this instance attached until Terminate is
        // called.
        LevelManager.OnInstantiateLevel += ClearCollection;
        PowerupSpawn.OnPowerupSpawnInitialized += RegisterPowerupSpawn;

        tankTransform = tankInput.transform;
    }

    public void Terminate()
    {
        LevelManager.OnInstantiateLevel -= ClearCollection;
        PowerupSpawn.OnPowerupSpawnInitialized -= RegisterPowerupSpawn;
    }

    public void UpdateBehaviour()
    {
        CalculateDistanceToPowerups();
        SortPowerupsByDistance();
    }

    private void CalculateDistanceToPowerups()
    {
        for ( int i = 0; i < powerupSpawners.Count; i++ )
        {
            powerupSpawners[i].CalculateDistance( tankTransform.position );
        }
    }


    /// <summary>
    /// In-place selection sort by distance. Example: distances [5,2,8] become [2,5,8] after the
    /// first pass swaps index 0 with index 1. With 0 or 1 entries the outer loop does not run.
    /// </summary>
    private void SortPowerupsByDistance()
    {
        int minIndex = 0;
        float min = Mathf.Infinity;
        for ( int i = 0; i < powerupSpawners.Count -1; i++)
        {
            min = powerupSpawners[i].distance;
            minIndex = i;
            for (int j = i+1; j < powerupSpawners.Count; j++)
            {
                float distance = powerupSpawners[j].distance;
                if ( distance < min )
                {
                    min = distance;
                    minIndex = j;
                }
            }
            PowerupInfo tempOld = powerupSpawners[minIndex];
            powerupSpawners[minIndex] = powerupSpawners[i];

            powerupSpawners[i] = tempOld;
        }

    }

    /// <summary>
    /// Returns the first active spawn in the current list order. With an empty list or no active
    /// powerup, it returns false and the zero vector.
    /// </summary>
    public bool GetClosestAvailable( out Vector3 closestAvailable )
    {

        closestAvailable = Vector3.zero;

        foreach ( PowerupInfo powerupInfo in powerupSpawners )
        {
            if ( powerupInfo.HasPowerupActive )
            {
                closestAvailable = powerupInfo.Position;
                return true;
            }
        }
        return false;
    }

    private void ClearCollection()
    {
        if ( powerupSpawners.Count > 0 )
        {
            powerupSpawners.Clear();
        }
    }

    private void RegisterPowerupSpawn( PowerupSpawn powerupSpawn )
    {
        powerupSpawners.Add( new PowerupInfo( powerupSpawn ) );
    }




    public class PowerupInfo
    {
        public PowerupSpawn powerupSpawn;

        public Vector3 Position => powerupSpawn.transform.position;
        public bool HasPowerupActive => powerupSpawn.HasPowerupActive;

        /// <summary>
        /// Infinity until CalculateDistance runs, so entries not yet measured sort to the end.
        /// </summary>
        public float distance = Mathf.Infinity;

        public PowerupInfo( PowerupSpawn powerupSpawn )
        {
            this.powerupSpawn = powerupSpawn;
        }

        public void SetPowerupInfo( float distance )
        {
            this.distance = distance;
        }

        public void CalculateDistance( Vector3 targetPosition )
        {
            distance = Vector3.Distance( Position, targetPosition );
        }
    }
}
