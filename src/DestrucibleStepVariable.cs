/*
 * Read-only data for one destructible step: a mesh, plus the debris prefab, particle system and
 * FMOD event path exposed as hit effects.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "Destructible Step", menuName = "Scriptable Object/Special/Destructible Step", order = 1)]
public class DestrucibleStepVariable : ScriptableObject
{
	[SerializeField] private Mesh mesh;
	[SerializeField] private GameObject debris;
	[SerializeField] private ParticleSystem particles;
	[SerializeField] [EventRef] private string sound;

	public Mesh Mesh { get => mesh; }
	public GameObject HitDebris { get => debris; }
	public ParticleSystem HitParticles { get => particles; }
	public string Sound { get => sound; }
}
