/*
 * Fires the Giga Volt shot at once and then starts the next charge. After spawning a pooled shot
 * and running the base Shoot, it plays the charge particles and raises OnChargeUp with
 * chargeUpTime. Activate and Deactivate raise their own events so listeners can show or clear the
 * charge.
 */
using System;
using UnityEngine;

public class WC_GigaVolt : Weapon
{
    [SerializeField] private ParticleSystem chargeUpParticles;
    [Header("Giga Volt Spesific")]
    [SerializeField] private float chargeUpTime = 0.5f;
    
    public Action<float> OnChargeUp;
    public Action<float> OnChargeActivate;
    public Action OnChargeDeactivate;

    private float timer;

    public float ChargeUpTime {
        get { return chargeUpTime; }
    }


    public override void Shoot(Players player, bool networkDummy = false)
    {
        BaseShot shot = GetPoolObject<BaseShot>(networkDummy);
        shot.transform.position = FixedSpawnPoint;
        newdir = spawnPoint.transform.forward;
        rot = Quaternion.LookRotation(newdir);
        shot.transform.rotation = rot;
        
        shot.Owner = owner;
        shot.gameObject.SetActive(true);

        base.Shoot(owner);

        if(chargeUpParticles != null)
        chargeUpParticles.Play();

        OnChargeUp?.Invoke(chargeUpTime);
    }

    public override void Activate()
    {
        OnChargeActivate?.Invoke(chargeUpTime);


        readyToFire = true;
        base.Activate();
    }

    public override void Deactivate(bool force = false)
    {
        // Stops every coroutine on this component before listeners are told to clear the charge.
        StopAllCoroutines();

        OnChargeDeactivate?.Invoke();

        base.Deactivate(force);
    }
}
