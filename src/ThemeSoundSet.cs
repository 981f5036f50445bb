/*
 * Ties a theme to FMOD event paths for ambience and a reverb snapshot. Each Has check is true
 * unless its path is empty.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "Theme sound set", menuName = "Scriptable Object/Sound/Theme Sound Set")]
public class ThemeSoundSet : ScriptableObject
{
	public Theme theme;
	[EventRef]
	public string ambienceSound;
    [EventRef]
    public string reverbSnapshot;

    public bool HasAmbienceSound()
	{
		return ambienceSound != "";
	}

    public bool HasReverbSnapshot()
    {
        return reverbSnapshot != "";
    }
}
