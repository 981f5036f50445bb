// Stand-in for UnityEngine: Time, advanced by the engine loop (1/60 s a frame, fixed steps of 0.02 s).
namespace UnityEngine
{
    /// <summary>
    /// Unity's Time also has realtimeSinceStartup, unscaledTime and maximumDeltaTime, which this
    /// stub lacks.
    /// </summary>
    public static class Time
    {
        internal static float frameTime;
        internal static float frameDelta;
        internal static bool inFixedStep;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime { get; internal set; }
        public static float time => inFixedStep ? fixedTime : frameTime;
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount => frameCount;

        internal static void Reset()
        {
            frameTime = 0f;
            frameDelta = 0f;
            inFixedStep = false;
            unscaledDeltaTime = 0f;
            fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
