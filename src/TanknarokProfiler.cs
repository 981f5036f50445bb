/*
 * Wraps Unity profiler begin and end sample calls so that each runs only while the
 * profiler-samples debug feature is switched on.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

public class TanknarokProfiler : MonoBehaviour
{
	public static void BeginSample(string str)
	{
        if (Debug_FeatureSelect.FeatureEnabled(Debug_FeatureSelect.Feature.PROFILER_SAMPLES))
        {
            Profiler.BeginSample(str);
        }
    }

	public static void EndSample()
	{
        if (Debug_FeatureSelect.FeatureEnabled(Debug_FeatureSelect.Feature.PROFILER_SAMPLES))
        {
            Profiler.EndSample();
        }
    }
}
