/*
 * Copies a tank's energy color onto a mesh renderer and/or a particle system on the same object.
 * Initialize must run before ChangeColor, because it finds the components and sets the flags that
 * ChangeColor checks.
 */
using UnityEngine;

public class ColorChanger : MonoBehaviour
{
    private ParticleSystem partSystem;
    private MeshRenderer meshRenderer;

    private bool hasParticleSystem;
    private bool hasMeshRenderer;

    private ParticleSystem.MainModule mainModule;

    /// <summary>
    /// The flags are only ever set to true here, never reset, so a component removed after
    /// Initialize is still treated as present.
    /// </summary>
    public void Initialize()
    {
        partSystem = GetComponent<ParticleSystem>();

        if (partSystem != null)
        {
            hasParticleSystem = true;
        }

        meshRenderer = GetComponent<MeshRenderer>();

        if (meshRenderer != null)
        {
            hasMeshRenderer = true;
        }
    }

    public void ChangeColor(TankPropertiesContent tank)
    {
        // The player material is read only when at least one target exists, so objects with
        // neither component never touch tank.PlayerMaterial.
        if (hasMeshRenderer || hasParticleSystem)
        {
            Color c = tank.PlayerMaterial.GetColor("_EnergyColor");

            if (hasMeshRenderer)
            {
                meshRenderer.material.color = c;
            }

            if (hasParticleSystem)
            {
                // The main module is a struct view of the particle system; writing startColor
                // through it updates the live system, and the catch only logs when the COLOR debug
                // category is active.
                try
                {
                    mainModule = partSystem.main;
                    mainModule.startColor = c;
                }
                catch (System.NullReferenceException)
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                    {
                        Debug.LogError("NullReference in ColorChanger. (Do not create your own module instances)");
                    }
                }
            }
        }
    }
}
