using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Bezier path, as saved in a BezierCurvePreset, with followers that travel along it at a steady
/// speed and start over at its end. Network_BezierPath keeps the followers' distances in step
/// between peers.
/// </summary>
public class BezierCurveSaveUtility : MonoBehaviour
{
    /// <summary>
    /// Chained cubic curves in world space: an anchor, two control points, the next anchor, and so
    /// on.
    /// </summary>
    public List<Vector3> points = new List<Vector3>();

    [SerializeField]
    private List<Transform> followers = new List<Transform>();

    /// <summary>
    /// Units per second along the path.
    /// </summary>
    [SerializeField]
    private float speed = 5;

    /// <summary>
    /// Straight steps per curve used to measure the path and place followers on it.
    /// </summary>
    private const int stepsPerCurve = 20;

    private List<Vector3> samples = new List<Vector3>();
    private List<float> sampleDistances = new List<float>();
    private float[] distanceTravelled;

    private void Awake()
    {
        SamplePath();
        distanceTravelled = new float[followers.Count];
    }

    private void Update()
    {
        float length = sampleDistances[sampleDistances.Count - 1];
        for (int i = 0; i < followers.Count; i++)
        {
            distanceTravelled[i] += speed * Time.deltaTime;
            if (length > 0)
            {
                distanceTravelled[i] %= length;
            }
            followers[i].position = GetPosition(distanceTravelled[i]);
        }
    }

    public float[] GetDistanceTravelledArray()
    {
        return (float[])distanceTravelled.Clone();
    }

    /// <summary>
    /// Takes over a distance only where it differs from this follower's by more than errorMargin,
    /// so small differences do not make the followers jump.
    /// </summary>
    public void SetAllDistanceTravelled(float[] distances, float errorMargin)
    {
        for (int i = 0; i < distances.Length && i < distanceTravelled.Length; i++)
        {
            if (Mathf.Abs(distances[i] - distanceTravelled[i]) > errorMargin)
            {
                distanceTravelled[i] = distances[i];
            }
        }
    }

    private void SamplePath()
    {
        samples.Clear();
        sampleDistances.Clear();
        if (points.Count > 0)
        {
            samples.Add(points[0]);
            sampleDistances.Add(0);
        }

        for (int i = 0; i + 3 < points.Count; i += 3)
        {
            for (int step = 1; step <= stepsPerCurve; step++)
            {
                Vector3 sample = GetCurvePoint(points[i], points[i + 1], points[i + 2], points[i + 3], (float)step / stepsPerCurve);
                sampleDistances.Add(sampleDistances[sampleDistances.Count - 1] + Vector3.Distance(samples[samples.Count - 1], sample));
                samples.Add(sample);
            }
        }

        if (samples.Count == 0)
        {
            samples.Add(transform.position);
            sampleDistances.Add(0);
        }
    }

    private Vector3 GetPosition(float distance)
    {
        for (int i = 1; i < samples.Count; i++)
        {
            if (distance <= sampleDistances[i])
            {
                float stepLength = sampleDistances[i] - sampleDistances[i - 1];
                float t = stepLength > 0 ? (distance - sampleDistances[i - 1]) / stepLength : 0;
                return Vector3.Lerp(samples[i - 1], samples[i], t);
            }
        }
        return samples[samples.Count - 1];
    }

    private static Vector3 GetCurvePoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1 - t;
        return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
    }
}
