/*
 * Drives the BHG charge-up effect. Initialize subscribes to the OnChargeUp event of the WC_BHG
 * component on the same object, and each charge-up plays the optional particle and then the sound.
 */
using UnityEngine;
using FMODUnity;

public class TV_BHG : TankVisual
{
    [SerializeField] [EventRef] private string chargeUpSnd = "";
    [SerializeField] private ParticleSystem chargeUpParticle;

    public override void Initialize()
    {
        base.Initialize();
        GetComponent<WC_BHG>().OnChargeUp += ChargeUp;
    }

    void ChargeUp(float duration)
    {
        if (chargeUpParticle != null)
            chargeUpParticle.Play();

        RuntimeManager.PlayOneShot(chargeUpSnd, transform.position);
    }

    public override void Shoot()
	{
		base.Shoot();
	}
}
