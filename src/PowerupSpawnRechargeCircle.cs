/*
 * Mirrors a sibling PowerupSpawn on a mesh. Each recharge fraction it reports is written to the
 * material's "_Recharge" float, the fill drops to 0 on enable and at END_RESPAWNING, and each
 * powerup change tints the material by the new weapon's installation type.
 */
using UnityEngine;

/// <summary>
/// Makes Unity add a PowerupSpawn alongside this component, so the GetComponent call in OnEnable
/// has something to find.
/// </summary>
[RequireComponent(typeof(PowerupSpawn))]
public class PowerupSpawnRechargeCircle : MonoBehaviour
{
    private PowerupSpawn powerupSpawn;

    [SerializeField] private MeshRenderer respawnObject;
    /// <summary>
    /// Shader float that receives the recharge fraction; the fill only shows if the material's
    /// shader exposes this name.
    /// </summary>
    private string rechargeShaderProperty = "_Recharge";

    #region Colors

    [Header("Colors")]
    [SerializeField] private Color mainPowerupColor;
    [SerializeField] private Color specialPowerupColor;
    [SerializeField] private Color buffPowerupColor;
    [SerializeField] private Color superBarrelColor;
    [SerializeField] private Color superAddonColor;

    #endregion

    private void OnEnable()
    {
        // Without a renderer every UpdateRechargeAmount call would fail, so the script disables
        // itself before subscribing to any event.
        if( respawnObject == null )
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.POWERUP))
            {
                Debug.LogError("The respawnObject of " + name + " has not been set in the inspector, disabling this script", this);
            }
            enabled = false;
            return;
        }

        powerupSpawn = GetComponent<PowerupSpawn>();
        powerupSpawn.OnRecharge += OnRecharging;
        powerupSpawn.OnPowerupStateChanged += OnPowerupStateChanged;
        powerupSpawn.OnPowerupChanged += OnPowerupChanged;

        // Starts with an empty circle; the spawn only reports fractions while it is in RESPAWNING.
        UpdateRechargeAmount( 0 );
    }

    private void OnDestroy()
    {
        powerupSpawn.OnRecharge -= OnRecharging;
        powerupSpawn.OnPowerupStateChanged -= OnPowerupStateChanged;
        powerupSpawn.OnPowerupChanged -= OnPowerupChanged;
    }

    #region Events

    /// <summary>
    /// t is respawnTimer / respawnTime, capped at 1; with a respawn time of 6 seconds, 3 seconds in
    /// gives 0.5.
    /// </summary>
    private void OnRecharging( float t )
    {
        UpdateRechargeAmount( t );
    }

    private void OnPowerupStateChanged( PowerupSpawn.PowerupState newPowerupState )
    {
        // When the "station" is fully restored
        if( newPowerupState == PowerupSpawn.PowerupState.END_RESPAWNING )
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.POWERUP))
            {
                Debug.Log("<color=red>End respawning</color>");
            }

            // In the frame the timer reaches its end, OnRecharge first passes 1, then this resets
            // the fill to 0 as the new powerup appears.
            EndRechargeSequence();
        }
    }

    /// <summary>
    /// Updates to reflect the new type of Powerup
    /// </summary>
    /// <param name="powerup">Powerup type</param>
    private void OnPowerupChanged( PowerupSpawnerElement powerup )
    {
        if ( respawnObject != null )
        {
            // Falls back to the main color for any installation type the switch does not list.
            Color color = mainPowerupColor;
            switch (powerup.weapon.InstallationType())
            {
                case WeaponInstallation.InstallationTypeEnum.BARREL:
                    color = mainPowerupColor;
                    break;
                case WeaponInstallation.InstallationTypeEnum.ADDON:
                    color = specialPowerupColor;
                    break;
                case WeaponInstallation.InstallationTypeEnum.BUFF:
                    color = buffPowerupColor;
                    break;
                case WeaponInstallation.InstallationTypeEnum.SUPERBARREL:
                    color = superBarrelColor;
                    break;
                case WeaponInstallation.InstallationTypeEnum.SUPERADDON:
                    color = superAddonColor;
                    break;
            }
            // Renderer.material gives this renderer its own material copy, so tinting does not
            // touch other objects that share the asset.
            respawnObject.material.color = color;
        }
    }

    #endregion

    #region Actions

    private void EndRechargeSequence()
    {
        UpdateRechargeAmount( 0f );
    }

    private void StartRecharge()
    {
        UpdateRechargeAmount( 0f );
    }

    private void UpdateRechargeAmount( float amount )
    {
        respawnObject.material.SetFloat( rechargeShaderProperty, amount );
    }

    #endregion
}
