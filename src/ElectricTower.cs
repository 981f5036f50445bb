/*
 * Visual tower node: Initialize stops its particles, SetActive(true) plays them with a one-shot
 * startup sound at its position, and SetActive(false) stops them.
 */
using UnityEngine;
using FMODUnity;

public class ElectricTower : MonoBehaviour
{
	[SerializeField] private ParticleSystem particles;

	[SerializeField] private Transform emissionPoint;
	public Vector3 GetEmissionPoint { get { return emissionPoint.position; } }

    [Header("Audio")]
    [EventRef]
    [SerializeField] private string towerStartUpSound;

    public void Initialize()
    {
		particles.Stop();
	}
    public void SetActive(bool value)
    {
		if (value)
        {
            particles.Play();
            RuntimeManager.PlayOneShot(towerStartUpSound, transform.position);

        } else
			particles.Stop();
    }
}
