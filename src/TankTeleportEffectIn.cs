using UnityEngine;

/// <summary>
/// Effect in the player's colour that plays where a tank appears, from the start of its respawn
/// until it is vulnerable again.
/// </summary>
public class TankTeleportEffectIn : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem teleportParticles;

    public void Initialize(TankPropertiesContent tank)
    {
        GetComponent<ColorChangeListener>().Initialize(tank);
    }

    public void StartTeleport(TankPropertiesContent tank)
    {
        transform.position = tank.Tank.transform.position;
        teleportParticles.Play();
    }

    public void EndTeleport()
    {
        teleportParticles.Stop();
    }

    public void Terminate(TankPropertiesContent tank)
    {
        GetComponent<ColorChangeListener>().Terminate(tank);
    }
}
