using System;
using UnityEngine;

/// <summary>
/// Small helpers shared by gameplay and network code: range remapping, ballistic launch data and a
/// frame-driven countdown timer.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Maps value from the range from1..to1 onto from2..to2 without clamping. Example: 5 in 0..10
    /// onto 0..1 gives 0.5.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// Launch velocity that carries a body from start to end under gravityY (negative, downwards)
    /// with its apex maxHeight above start. maxHeight must exceed the height of end over start.
    /// </summary>
    public static ThrowData CalculateThrowData(Vector3 start, Vector3 end, float maxHeight, float gravityY)
    {
        float displacementY = end.y - start.y;
        Vector3 displacementXZ = new Vector3(end.x - start.x, 0f, end.z - start.z);

        // Time up to the apex plus time down from the apex to the end height.
        float time = Mathf.Sqrt(-2f * maxHeight / gravityY) + Mathf.Sqrt(2f * (displacementY - maxHeight) / gravityY);

        ThrowData data;
        data.velocity = displacementXZ / time + Vector3.up * Mathf.Sqrt(-2f * gravityY * maxHeight);
        return data;
    }

    public struct ThrowData
    {
        public Vector3 velocity;
    }

    /// <summary>
    /// Counts up by Time.deltaTime on each Update while active and raises OnTimerReached once when
    /// the duration is reached. The timer stays active after that until Cancel or ResetTimer.
    /// </summary>
    public class Timer
    {
        public Action OnTimerReached;

        private float duration;
        private float elapsed;

        public bool Active { get; private set; }
        public bool DurationReached { get; private set; }

        public Timer(float duration, bool active = true)
        {
            this.duration = duration;
            Active = active;
        }

        /// <summary>
        /// Restarts the count from zero and activates the timer.
        /// </summary>
        public void ResetTimer()
        {
            elapsed = 0f;
            DurationReached = false;
            Active = true;
        }

        public void Cancel()
        {
            Active = false;
        }

        public void Update()
        {
            if (!Active || DurationReached)
            {
                return;
            }

            elapsed += Time.deltaTime;
            if (elapsed >= duration)
            {
                DurationReached = true;
                OnTimerReached?.Invoke();
            }
        }
    }
}
