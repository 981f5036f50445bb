/*
 * Runtime list of audio clips whose Variable property exposes the base list directly.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AudioClipList", menuName = "Scriptable Object/Collection/Audio Clip List", order = 1)]
public class AudioClipListVariable : RuntimeSet<AudioClip>
{
    public List<AudioClip> Variable
    {
        get { return list; }
        set { list = value; }
    }

    public AudioClip GetRandom()
    {
        // Integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1.
        return list[Random.Range(0, list.Count)];
    }
}
