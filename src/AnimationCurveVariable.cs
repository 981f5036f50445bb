/*
 * Asset holding one AnimationCurve, which is read and replaced through the Variable property.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[CreateAssetMenu(fileName = "AnimationCurveVariable", menuName = "Scriptable Object/Special/Animation/Curve", order = 1)]
public class AnimationCurveVariable : ScriptableObject
{
	[SerializeField] private AnimationCurve variable;

	public AnimationCurve Variable
	{
		get { return variable; }
		set { variable = value; }
	}
}
