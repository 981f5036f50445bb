using UnityEngine;

/// <summary>
/// Effect in the player's colour that plays once where a tank disappears.
/// </summary>
public class TankTeleportEffectOut : MonoBehaviour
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

    public void Terminate(TankPropertiesContent tank)
    {
        GetComponent<ColorChangeListener>().Terminate(tank);
    }
}
