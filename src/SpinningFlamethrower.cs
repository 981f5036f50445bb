/*
 * A trap that spawns a flamethrower at each spawn point and, while not paused, spins about its Y
 * axis; Activate and Deactivate turn it on and off. Offline, Start spawns the flamethrowers at
 * once. Under Bolt, Delay first waits two seconds, less half the ping on a client. Independent
 * traps start by themselves, while dependent ones wait for Activate. Only the server or an offline
 * game rotates it.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;

public class SpinningFlamethrower : Saveable_Entity
{
    /// <summary>
    /// When true the trap runs as soon as it is spawned; when false it stays paused until Activate
    /// is called.
    /// </summary>
    public bool indepentent = true;
    public double rotationSpeed = 15;
    public double range = 25;
    [Header("What way to spin"), SerializeField]
    private bool spinRight = true;
    [SerializeField]
    private Transform[] spawnPoints;
    [SerializeField]
    private Flamethrower flameThrowerPrefab;
    [SerializeField]
    private bool spinLeft;
    /// <summary>
    /// Filled by Start or Delay. Activate and Deactivate reach only instances already in the list,
    /// so calls made earlier change only paused.
    /// </summary>
    private List<Flamethrower> flamethrowers = new List<Flamethrower>();


    /// <summary>
    /// Starts true, so nothing spins before the flamethrowers exist.
    /// </summary>
    private bool paused = true;

    IEnumerator Delay() 
    {
        var serverLag = 0f;

        if (BoltNetwork.IsClient) 
        {
            serverLag = BoltNetwork.Server.PingNetwork / 2;
        }

        if (BoltNetwork.IsClient)
        {
            yield return new WaitForSeconds(Mathf.Abs(2 - serverLag));
        }
        else
        {
            yield return new WaitForSeconds(2);
        }

        for (var i = 0; i < spawnPoints.Length; i++)
        {
            var instance = Instantiate(flameThrowerPrefab, spawnPoints[i].position, spawnPoints[i].rotation, spawnPoints[i]);

            // Only the first flamethrower plays the beam sound.
            if (i > 0) 
            {
                instance.PlayBeamSound = false;
            }

            // Every child particle system is restarted once per spawned flamethrower, including
            // those under earlier instances.
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }

            // Range is truncated to an int, so 25.9 becomes 25.
            instance.Range = (int)range;
            // A dependent trap's flames start only if Activate came during the delay.
            instance.Active = indepentent || !paused;

            flamethrowers.Add(instance);
        }

        // An independent trap starts spinning here; a dependent one keeps the state that Activate
        // or Deactivate left it in.
        if (indepentent) paused = false;
    }

    /// <summary>
    /// Starter rotasjonen, flammekasterne og partikkeleffektene.
    /// </summary>
    public override void Activate() 
    {
        // Clearing paused lets Update spin the trap on the server or offline.
        paused = false;

        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) 
        {
            ps.Play();
        }

        foreach (Flamethrower instance in flamethrowers) 
        {
            instance.Active = true;
        }

    }

    /// <summary>
    /// Stopper rotasjonen og flammekasterne.
    /// </summary>
    public override void Deactivate() 
    {
        paused = true;

        foreach (Flamethrower instance in flamethrowers)
        {
            instance.Active = false;
        }
    }

    /// <summary>
    /// In the offline branch a dependent trap calls Deactivate on each pass, which disables the
    /// flamethrowers listed so far and keeps paused true.
    /// </summary>
    void Start() 
    {
        if (!BoltNetwork.IsRunning)
        {
            for (var i = 0; i < spawnPoints.Length; i++)
            {
                flamethrowers.Add(Instantiate(flameThrowerPrefab, spawnPoints[i].position, spawnPoints[i].rotation, spawnPoints[i]));

                if (i > 0) 
                {
                    // The index matches the new instance, because exactly one is added per pass.
                    flamethrowers[i].PlayBeamSound = false;
                }

                if (indepentent)
                {
                    flamethrowers[i].Active = true;
                    paused = false;
                }
                else 
                {
                    Deactivate();
                }

                flamethrowers[i].Range = (int)range;
            }
        }
        else 
        {
            StartCoroutine(Delay());
        }
    }

    void Update()
    {
        // Clients never rotate the trap here.
        if (BoltNetwork.IsClient) {
            return;
        }

        if (paused == false) 
        {
            // Rotate uses degrees, so a rotationSpeed of 15 turns the trap 15 degrees per second.
            // spinRight wins if both flags are set; with neither set, the trap doesn't turn.
            if (spinRight)
            {
                transform.Rotate(0, Time.deltaTime * (float)rotationSpeed, 0);
            }
            else if (spinLeft)
            {
                transform.Rotate(0, Time.deltaTime * (float)-rotationSpeed, 0);
            }
        }
    }
}
