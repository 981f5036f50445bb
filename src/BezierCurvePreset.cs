/*
 * Asset storing a Bezier curve setup: a point list, a closed flag, a flag for no control points
 * and a control mode kept as an int. Each value has a read-write property.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Bezier Curve Preset", menuName = "Scriptable Object/Special/Bezier Curve Preset", order = 1)]
public class BezierCurvePreset : ScriptableObject
{
	[SerializeField] private List<Vector3> points;
	[SerializeField] private bool isClosed;
	[SerializeField] private bool noControlPoints;
	[SerializeField] private int controlMode;

	public List<Vector3> Points { get => points; set => points = value; }
	public bool IsClosed { get => isClosed; set => isClosed = value; }
	public bool NoControlPoints { get => noControlPoints; set => noControlPoints = value; }
	public int ControlMode { get => controlMode; set => controlMode = value; }
}
