/*
 * Asset pairing an FMOD event path with a bpm value.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "Audio Clip Data", menuName = "Scriptable Object/Special/Audio/Audio Clip Data", order = 1)]
public class AudioClipData : ScriptableObject
{
    [EventRef]
    public string audioSource;
    public int bpm;
}
