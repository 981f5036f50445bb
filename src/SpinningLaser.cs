/*
 * A trap that spawns an active laser beam at each spawn point, then spins about its Y axis at
 * rotationSpeed degrees per second. Offline, Start spawns the beams and sets ready at once. Under
 * Bolt, Delay spawns them right away but holds ready back for two seconds, less half the ping on a
 * client. Update rotates only once ready is set, and never on a client.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;

public class SpinningLaser : Saveable_Entity
{
    public double rotationSpeed = 15;
    public double laserRange = 25;
    /// <summary>
    /// Gates rotation in Update until the start delay has passed.
    /// </summary>
    bool ready = false;
    [Header("What way to spin"), SerializeField]
    private bool spinRight = true;
    [SerializeField]
    private Transform[] spawnPoints;
    [SerializeField]
    private LaserBeam laserBeamPrefab;
    [SerializeField]
    private bool spinLeft;

    IEnumerator Delay() 
    {
        // The beams are created before the wait, so they fire while the trap is still standing
        // still.
        for (var i = 0; i < spawnPoints.Length; i++)
        {
            var instance = Instantiate(laserBeamPrefab, spawnPoints[i].position, spawnPoints[i].rotation, spawnPoints[i]);

            instance.Active = true;
            instance.Range = (float)laserRange;
        }

        var serverLag = 0f;

        if (BoltNetwork.IsClient) 
        {
            serverLag = BoltNetwork.Server.PingNetwork / 2;
        }

        if (BoltNetwork.IsClient)
        {
            // Mathf.Abs keeps the wait positive even when half the ping exceeds 2: a half-ping of
            // 2.5 gives 0.5 seconds.
            yield return new WaitForSeconds(Mathf.Abs(2 - serverLag));
        }
        else
        {
            yield return new WaitForSeconds(2);
        }

        ready = true;
    }

    void Start()
    {
        if (!BoltNetwork.IsRunning)
        {
            for (var i = 0; i < spawnPoints.Length; i++)
            {
                var instance = Instantiate(laserBeamPrefab, spawnPoints[i].position, spawnPoints[i].rotation, spawnPoints[i]);

                instance.Active = true;
                instance.Range = (float)laserRange;
            }

            ready = true;
        }
        else 
        {
            StartCoroutine(Delay());
        }
    }

    void Update()
    {
        // The server and the offline game rotate; clients never rotate here.
        if (!ready || BoltNetwork.IsClient) {
            return;
        }

        // spinRight wins if both flags are set; with neither set, the trap doesn't rotate.
        if (spinRight)
        {
            transform.Rotate(0, Time.deltaTime * (float)rotationSpeed, 0);
        }
        else if (spinLeft)
        {
            transform.Rotate(0, Time.deltaTime * (float)-rotationSpeed, 0);
        }
    }
    
    /// <summary>
    /// Draws a 10-unit ray along each spawn point's forward axis in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        foreach (Transform trans in spawnPoints) {
            Gizmos.DrawRay(trans.position, trans.forward * 10);
        }
    }
}
