// Stand-in for UnityEngine Profiling, Analytics and Video: profiler samples and video playback go nowhere; analytics events go to the log.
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
            Debug.Log("Analytics event " + customEventName + ": " + string.Join(", ", eventData));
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
