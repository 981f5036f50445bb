using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays the music: the first track from start-up, the game track once play begins. Turning the
/// music off stops the current track; turning it on starts that track again.
/// </summary>
public class MusicManager : MonoBehaviour
{
    [SerializeField, EventRef] private string firstTrack;
    [SerializeField, EventRef] private string gameTrack;

    private EventInstance firstTrackInstance;
    private EventInstance gameTrackInstance;
    private EventInstance currentTrack;
    private bool musicOn = true;

    public void Init()
    {
        firstTrackInstance = RuntimeManager.CreateInstance(firstTrack);
        gameTrackInstance = RuntimeManager.CreateInstance(gameTrack);
        currentTrack = firstTrackInstance;
    }

    public void PlayFirstTrack()
    {
        PlayTrack(firstTrackInstance);
    }

    public void StartGame()
    {
        currentTrack.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        PlayTrack(gameTrackInstance);
    }

    public void ToggleMusic()
    {
        SetMusicToggle(!musicOn);
    }

    public void SetMusicToggle(bool value)
    {
        musicOn = value;

        if (musicOn)
        {
            currentTrack.start();
        }
        else
        {
            currentTrack.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    private void PlayTrack(EventInstance track)
    {
        currentTrack = track;

        if (musicOn)
        {
            currentTrack.start();
        }
    }
}
