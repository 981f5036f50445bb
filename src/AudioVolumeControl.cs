/*
 * Keeps FMOD bus volumes in step with the saved volume settings, which hold values from 0 to 100.
 * Start looks up the master, SFX, music, ambience and UI buses, applies each setting once and
 * subscribes to level unloads. Update then reapplies the settings every frame, but SetBusVolume
 * changes a bus only when its setting differs from the last value applied to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioVolumeControl : MonoBehaviour
{
    private FMOD.Studio.EventInstance volumeTestEvent;

    private FMOD.Studio.Bus masterBus;
    private FMOD.Studio.Bus sfxBus;
    private FMOD.Studio.Bus musicBus;
    private FMOD.Studio.Bus ambienceBus;
    private FMOD.Studio.Bus uiBus;

    [Header("Master Volume")]
    [SerializeField] private IntVariable masterVolume = null;

    [Header("Music Volume")]
    [SerializeField] private IntVariable musicVolume = null;

    [Header("SFX Volume")]
    [SerializeField] private IntVariable sfxVolume = null;

    /// <summary>
    /// -1 lies outside the 0 to 100 range, so the first SetBusVolume call for each bus always
    /// applies the setting.
    /// </summary>
    private float currentMasterVolume = -1;
    private float currentMusicVolume = -1;
    private float currentSfxVolume = -1;
    private float currentAmbienceVolume = -1;
    private float currentUiVolume = -1;

    void Start()
    {
        masterBus = FMODUnity.RuntimeManager.GetBus("bus:/");
        sfxBus = FMODUnity.RuntimeManager.GetBus("bus:/SFX_MASTER");
        musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Music_MASTER");
        ambienceBus = FMODUnity.RuntimeManager.GetBus("bus:/AMB_MASTER");
        uiBus = FMODUnity.RuntimeManager.GetBus("bus:/UI_MASTER");
        // The example sound is created once here and restarted whenever an SFX or ambience change
        // is applied in Update, so moving the SFX setting replays it on each frame the value
        // changes.
        volumeTestEvent = FMODUnity.RuntimeManager.CreateInstance("event:/UI/Menu/SFX_VolumeExample");

        SetBusVolume(masterBus, ref currentMasterVolume, masterVolume.Variable);
        SetBusVolume(sfxBus, ref currentSfxVolume, sfxVolume.Variable);
        SetBusVolume(musicBus, ref currentMusicVolume, musicVolume.Variable);
        SetBusVolume(ambienceBus, ref currentAmbienceVolume, sfxVolume.Variable);
        SetBusVolume(uiBus, ref currentUiVolume, sfxVolume.Variable);

        LevelManager.OnLevelUnloaded += OnLevelUnloaded;
    }

    private void OnLevelUnloaded()
    {
        // When a level unloads, stops every event still playing on the SFX bus and lets each one
        // fade out.
        sfxBus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    void Update()
    {
        SetBusVolume(masterBus, ref currentMasterVolume, masterVolume.Variable);
        // Ambience and UI follow the SFX setting, each with its own last value.
        SetBusVolume(sfxBus, ref currentSfxVolume, sfxVolume.Variable, true);
        SetBusVolume(ambienceBus, ref currentAmbienceVolume, sfxVolume.Variable, true);
        SetBusVolume(musicBus, ref currentMusicVolume, musicVolume.Variable);
        SetBusVolume(uiBus, ref currentUiVolume, sfxVolume.Variable);
    }

    public void SetBusVolume(FMOD.Studio.Bus bus, ref float currentVolume, float newVolume, bool triggerExample = false)
    {
        if (currentVolume == newVolume)
        {
            return;
        }
        bus.setVolume(VolumeRemap(newVolume));
        currentVolume = newVolume;
        if (triggerExample)
        {
            volumeTestEvent.start();
        }
    }

    /// <summary>
    /// Maps a value from the [0,100] interval to the [0,1] interval
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public float VolumeRemap(float value)
    {
        float oldMin = 0;
        float newMin = 0;
        float oldMax = 100;
        float newMax = 1;
        // This is a linear rescale: 0 maps to 0, 50 to 0.5 and 100 to 1. Values outside 0 to 100
        // are not clamped.
        return (((value - oldMin) / (oldMax - oldMin)) * (newMax - newMin)) + newMin;
    }
}
