/*
 * Plays, stops, clears or restarts, as a group, all particle systems on this object and its
 * children. The list is gathered once: in Awake, or lazily on the first command if one arrives
 * earlier. Systems added afterwards are not included.
 */
using UnityEngine;

public class ParticleSystemPlayer : MonoBehaviour
{
    enum PlayState
    {
        PLAY,
        STOP,
        STOP_AND_CLEAR,
        RESTART
    }

    /// <summary>
    /// GetComponentsInChildren by default skips systems on inactive objects.
    /// </summary>
    private ParticleSystem[] particles;
    private int particleCount;

    private bool initialized;
    
    void Awake()
    {
        // The flag prevents a second scan if a command already triggered Initialize before Awake.
        if (!initialized)
        {
            Initialize();
        }
    }

    private void Initialize()
    {
        particles = GetComponentsInChildren<ParticleSystem>();
        particleCount = particles.Length;
        initialized = true;
    }

    public void Play()
    {
        ToggleParticles(PlayState.PLAY);
    }

    public void Stop()
    {
        ToggleParticles(PlayState.STOP);
    }
    
    public void StopAndClear()
    {
        ToggleParticles(PlayState.STOP_AND_CLEAR);
    }

    public void Restart()
    {
        ToggleParticles(PlayState.RESTART);
    }

    private void ToggleParticles(PlayState playState)
    {
        if (!initialized)
        {
            Initialize();
        }
        for (var i = 0; i < particleCount; i++)
        {
            if (playState == PlayState.PLAY)
            {
                // Passing false for withChildren makes each system act only on itself. Child
                // systems are already in the array, so they are not handled twice.
                particles[i].Play(false);
            }
            else if (playState == PlayState.STOP)
            {
                particles[i].Stop(false);
            }
            else if(playState == PlayState.STOP_AND_CLEAR)
            {
                particles[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            else if (playState == PlayState.RESTART)
            {
                // Existing particles are cleared before playing, so the effect starts again from
                // empty.
                particles[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                particles[i].Play(false);
            }
        }
    }

}
