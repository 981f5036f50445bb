// Stand-in for UnityEngine Profiling, Analytics and Video: profiler samples, analytics events and video playback go nowhere.
using System.Collections.Generic;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class AnalyticsEvent
    {
        public static void Custom(string customEventName, IDictionary<string, object> eventData)
        {
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
