/*
 * Maps a single 0 to 1 value onto a particle system's start color through a gradient, and onto its
 * emission rate through a curve, either over time or over distance. The color and emission
 * mappings are switched on separately. SetValue is the entry point: it clamps the value and
 * reapplies the enabled mappings immediately. The serialized value field takes effect only through
 * SetValue.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public class ParticleSystemModifier : MonoBehaviour
{
    private enum EmissionType
    {
        TIME,
        DISTANCE
    }
    
    [Header("Particle System")]
    [SerializeField] private ParticleSystem particleSystemToModify = default;
    
    [Header("Emission")]
    [SerializeField] private EmissionType emissionType = default;
    [SerializeField] private bool useEmissionOverValue = default;
    [SerializeField] private AnimationCurve emissionOverValue = default;

    [Header("Color")] 
    [SerializeField] private bool useColorOverValue = default;
    [SerializeField] private Gradient colorOverValue = default;
    
    
    [Header("Value")]
    [Range(0f, 1f)]
    [SerializeField] private float value = 0f;

    public void SetValue(float newValue)
    {
        if (newValue > 1f || newValue < 0f)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.OTHER))
            {
                Debug.LogWarning("Value passed to ParticleSystemModifier was out of the range 0-1, clamping has been applied", this);
            }
        }
        // For example, 1.3 becomes 1 and -0.2 becomes 0, after the warning above.
        value = Mathf.Clamp01(newValue);
        ModifyParticleSystem();
    }

    private void ModifyParticleSystem()
    {
        // An unassigned system makes the whole call a no-op with a warning, instead of throwing.
        if (ParticleSystemExists())
        {
            if (useColorOverValue)
            {
                ApplyColorOverValue();
            }
            if (useEmissionOverValue)
            {
                ApplyEmissionOverValue();
            }
        }
    }

    private void ApplyColorOverValue()
    {
        var main = particleSystemToModify.main;
        // The module accessor is a struct, but assigning through it writes to the particle system
        // itself.
        main.startColor = colorOverValue.Evaluate(value);
    }

    private void ApplyEmissionOverValue()
    {
        var emission = particleSystemToModify.emission;
        // Only the selected rate is written; the other rate keeps whatever value it already had.
        switch (emissionType)
        {
            case EmissionType.TIME:
                emission.rateOverTime = emissionOverValue.Evaluate(value);
                break;
            case EmissionType.DISTANCE:
                emission.rateOverDistance = emissionOverValue.Evaluate(value);
                break;
        }
    }

    private bool ParticleSystemExists()
    {
        if (particleSystemToModify != null)
        {
            return true;
        }
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.OTHER))
        {
            Debug.LogWarning("Particle system to modify has not been set, please do so", this);
        }
        return false;
    }

}
