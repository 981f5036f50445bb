using System;
using UnityEngine;

/// <summary>
/// Keeps the beat of a piece of music and announces every beat with the tempo, so objects such as
/// BounceBeat can move in time with it.
/// </summary>
public class Metronome : MonoBehaviour
{
    /// <summary>
    /// Raised on every beat with the tempo in beats per minute.
    /// </summary>
    public static Action<double> BeatAction;

    [SerializeField]
    private AudioClipData audioClipData;

    private double timeSinceBeat;

    private void OnEnable()
    {
        timeSinceBeat = 0;
    }

    private void Update()
    {
        if (audioClipData.bpm <= 0)
        {
            return;
        }

        double beatLength = 60.0 / audioClipData.bpm;
        timeSinceBeat += Time.deltaTime;
        while (timeSinceBeat >= beatLength)
        {
            timeSinceBeat -= beatLength;
            BeatAction?.Invoke(audioClipData.bpm);
        }
    }
}
