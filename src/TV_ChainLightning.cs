/*
 * Shows the chain lightning charge-up. Initialize subscribes to WC_ChainLightning.OnChargeUp and
 * creates a hidden charger line under visualRoot. Each charge-up tints that line and shows it for
 * the charge duration, and Shoot hides it again.
 */
using UnityEngine;
using FMODUnity;

public class TV_ChainLightning : TankVisual
{
	[SerializeField] private TankPropertiesList tanks;
	[SerializeField] private WC_LaserSightLine chainShotChargerPrefab;
	[SerializeField] [EventRef] private string chargeUpSnd = "";

	private WC_LaserSightLine chainShotCharger;
	private ColorChangeListener colorChanger;

    public override void Initialize()
    {
        base.Initialize();

        GetComponent<WC_ChainLightning>().OnChargeUp += ChargeUp;

        colorChanger = GetComponentInChildren<ColorChangeListener>();

        // The charger only exists after this runs, so ChargeUp and Shoot need Initialize to have
        // run first.
        chainShotCharger = Instantiate(chainShotChargerPrefab, visualRoot);
        chainShotCharger.Deactivate();
    }

    void ChargeUp(Players player, float duration)
	{
        if (colorChanger != null)
            colorChanger.Initialize(tanks.GetTank(player));

        // The line takes "_RimColor" from the firing player's tank material, so it matches that
        // player's colour.
        chainShotCharger.SetColor(tanks.GetTank(player).PlayerMaterial.GetColor("_RimColor"));
		chainShotCharger.SetDuration(duration);
		chainShotCharger.Activate();

        RuntimeManager.PlayOneShot(chargeUpSnd, transform.position);
    }

	public override void Shoot()
	{
		base.Shoot();
		chainShotCharger.Deactivate();
	}
}
