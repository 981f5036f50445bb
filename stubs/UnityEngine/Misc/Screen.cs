// Stand-in for UnityEngine Screen and QualitySettings: they keep the resolution and quality settings set on them (one screen of 1920 x 1080 at first).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public enum FullScreenMode
    {
        FullScreenWindow,
        Windowed
    }

    public static class Screen
    {
        static Screen()
        {
            EngineLoop.Resetting += () =>
            {
                width = 1920;
                height = 1080;
                fullScreen = true;
            };
        }

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; } = true;

        public static FullScreenMode fullScreenMode
        {
            get { return fullScreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static Resolution[] resolutions
        {
            // Only the current size is listed, unlike Unity, which lists every full-screen mode
            // the display supports.
            get { return new[] { new Resolution { width = width, height = height } }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum ShadowQuality
    {
        Disable,
        HardOnly,
        All
    }

    public enum ShadowResolution
    {
        Low,
        Medium,
        High
    }

    public static class QualitySettings
    {
        static QualitySettings()
        {
            EngineLoop.Resetting += () =>
            {
                antiAliasing = 0;
                vSyncCount = 1;
                shadows = ShadowQuality.All;
                shadowResolution = ShadowResolution.High;
                softParticles = true;
            };
        }

        public static int antiAliasing { get; set; }

        public static int vSyncCount { get; set; } = 1;

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;

        public static bool softParticles { get; set; } = true;

        /// <summary>
        /// The level is ignored, unlike Unity, which switches to it and its settings.
        /// </summary>
        public static void SetQualityLevel(int index)
        {
        }
    }
}
