// Stand-in for UnityEngine: Application, the player's facts; the data folder is the user's own, unless the host or a test sets one.
using System;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        // Unity's folder on Linux, in the user's config folder; the host or a test may point it elsewhere.
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "DefaultCompany", "TankGame");

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
        public static bool quitRequested { get; private set; }

        static Application()
        {
            EngineLoop.Resetting += () =>
            {
                quitRequested = false;
                systemLanguage = SystemLanguage.English;
            };
        }

        public static void Quit()
        {
            quitRequested = true;
        }
    }
}
