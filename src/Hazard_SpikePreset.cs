/*
 * Read-only spike hazard preset with a start delay, an interval, and the Independent and
 * ActivateByTrigger flags, all set in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Spike Preset", menuName = "Scriptable Object/Hazard Preset/Spike Preset", order = 1)]
public class Hazard_SpikePreset : ScriptableObject
{
	[SerializeField] private float startDelay;
	[SerializeField] private float interval;
	[SerializeField] private bool independent;
	[SerializeField] private bool activateByTrigger;

	public float StartDelay { get => startDelay; }
	public float Interval { get => interval; }
	public bool Independent { get => independent; }
	public bool ActivateByTrigger { get => activateByTrigger; }
}
