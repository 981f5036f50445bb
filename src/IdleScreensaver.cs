/*
 * Acts as an idle screensaver driven by Rewired input. Time without a button press from any player
 * builds up, and once it reaches idleTime a video plays on a RawImage. On entry the music and
 * effect volumes are saved and muted, and the idle volume is raised to 100. The next press from
 * any player resets the count and puts the saved volumes back.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using Rewired;

public class IdleScreensaver : MonoBehaviour
{
    [Header("Idle Time")]

    [SerializeField]
    private float idleTime = 20;

    [SerializeField]
    private float count;
    [SerializeField]
    private bool idle;

    public VideoPlayer videoPlayer;
    public RawImage idleImage;

    [Header("Audio Volume")]
    [SerializeField]
    private IntVariable musicVolume;

    [SerializeField]
    private IntVariable sfxVolume;

    [SerializeField]
    private IntVariable idleVolume;

    private int prevMusicVolume;

    private int prevSfxVolume;

    void Start()
    {
        idleImage.enabled = false;
       
    }

    // Update is called once per frame
    void Update()
    {
        count += Time.deltaTime;
        
        foreach(Player player in ReInput.players.AllPlayers)
        {
            if (player.GetAnyButton() || player.GetAnyNegativeButton())
            {
                count = 0;
            }
            if(player.GetAnyButton() || player.GetAnyNegativeButton())
            {
                if (idle)
                {
                    ExitScreenIdle();
                }
            }
        }
        

        // The idle check stops a second entry, which would overwrite the saved volumes with the
        // zeros set on the first one.
        if (count >= idleTime && !idle)
        {
            EnterScreenIdle();
        }
    }

    void EnterScreenIdle()
    {
        
        idle = true;
        videoPlayer.Play();
        idleImage.enabled = true;
          
        prevMusicVolume = musicVolume.Variable;
        prevSfxVolume = sfxVolume.Variable;

        musicVolume.Variable = 0;
        sfxVolume.Variable = 0;

        idleVolume.Variable = 100;
    }

    void ExitScreenIdle()
    {
        
        idle = false;
        videoPlayer.Stop();
        idleImage.enabled = false;

        // Restores the values captured in EnterScreenIdle; the idle volume drops back to zero.
        musicVolume.Variable = prevMusicVolume;
        sfxVolume.Variable = prevSfxVolume;

        idleVolume.Variable = 0;
    }
}
