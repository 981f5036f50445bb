using UnityEngine;

/// <summary>
/// Non-flying missile model that wears the owning player's colours and follows colour changes live.
/// </summary>
public class ControlledMissileDummy : MonoBehaviour
{
    TankPropertiesContent tankOwner;

    [SerializeField]
    private Material missileMaterial;

    [SerializeField]
    private MeshRenderer rocket;

    public void Initialize(Players playerID, TankPropertiesList tanks)
    {
        tankOwner = tanks.GetTank(playerID);
        tankOwner.OnColorKeyChanged += OnColorChanged;

        // The material is instanced per dummy, and re-read because materials returns a copy of the
        // array.
        missileMaterial = new Material(missileMaterial);
        rocket.GetComponent<MeshRenderer>().materials[0] = missileMaterial;
        missileMaterial = rocket.GetComponent<MeshRenderer>().materials[0];

        SetMissileMaterial(tankOwner.PlayerMaterial);
    }

    /// <summary>
    /// Unsubscribes so the tank properties asset does not keep calling into a destroyed dummy.
    /// </summary>
    private void OnDestroy()
    {
        if (tankOwner != null)
            tankOwner.OnColorKeyChanged -= OnColorChanged;
    }

    /// <summary>
    /// Copies texture from the tank's player material
    /// </summary>
    /// <param name="tank"> Tank which holds the player color material.</param>
    private void OnColorChanged(TankPropertiesContent tank)
    {
        SetMissileMaterial(tank.PlayerMaterial);
    }

    /// <summary>
    /// Copies texture and colors from params to the missile material
    /// </summary>
    /// <param name="playerMat">Material which hold relevant values.</param>
    private void SetMissileMaterial(Material playerMat)
    {
        missileMaterial.SetTexture("_MainTex", playerMat.GetTexture("_MainTex"));
        missileMaterial.SetColor("_SilhouetteColor", playerMat.GetColor("_SilhouetteColor"));
        missileMaterial.SetColor("_RimColor", playerMat.GetColor("_RimColor"));
    }

    // Dummy use only

    /// <summary>
    /// Activates dummy missile and copies colors (if not null)
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);

        // Play particle
        GetComponentInChildren<ParticleSystem>().Play();

        // Set material
        if (tankOwner != null)
        {
            SetMissileMaterial(tankOwner.PlayerMaterial);
        }
    }
    /// <summary>
    /// Deactivates dummy missile
    /// </summary>
    public void Deactivate()
    {
        gameObject.SetActive(false);
        // The dummy is inactive by now, so its inactive particles are looked up too.
        GetComponentInChildren<ParticleSystem>(true).Stop();
    }
}
