/*
 * Drives two particle effects on a rocket, an idle glow and a booster, both made from prefabs.
 * Initialize must run before any other method, since the rest act on the instances it creates. It
 * parents each instance at its location transform and leaves both stopped.
 */
using UnityEngine;

// UTILITY SCRIPT
public class RocketEngine : MonoBehaviour {
    [Header("Prefabs")]
    [SerializeField] private ParticleSystem idleGlowPrefab;
    [SerializeField] private ParticleSystem boosterPrefab;

    [Header("Locations")]
    [SerializeField] private Transform idleGlowLocation;
    [SerializeField] private Transform boosterLocation;

    private ParticleSystem idleGlow;
    private ParticleSystem booster;

    public void Initialize() {
        idleGlow = Instantiate(idleGlowPrefab, idleGlowLocation.position, idleGlowLocation.rotation, idleGlowLocation);
        booster = Instantiate(boosterPrefab, boosterLocation.position, boosterLocation.rotation, boosterLocation);

        idleGlow.transform.localPosition = Vector3.zero;
        booster.transform.localPosition = Vector3.zero;

        Deactivate();
    }
    public void StartBoost() {
        booster.Play();
    }
    public void StopBoost() {
        booster.Stop();
    }
    public void Activate() {
        idleGlow.Play();
    }
    public void Deactivate() {
        idleGlow.Stop();
        booster.Stop();
    }
}
