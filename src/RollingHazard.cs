/*
 * Rolling stun hazard that explodes on contact. It explodes on touching an actor (server only),
 * the hazard or area-of-effect layers, or another object on its own layer when collideWithSelf is
 * set. Outside Bolt clients, DestroyShot spawns the death particle, deals stun damage through
 * DamageManager and disables the object. Bolt clients instead play the sound and particle when the
 * object is disabled. Offline, OnEnable restores the visual and collider so pooled instances can
 * be reused.
 */
using System;
using Bolt;
using FMODUnity;
using UnityEngine;

public class RollingHazard : BaseShot {
    [Header("Collide with other Hazards of same type (Same Layer)")]
    [SerializeField]
    private bool collideWithSelf;

    [Header("Despawn Time")]
    [SerializeField]
    private float despawnTime = float.PositiveInfinity;

    [Header("Visual")]
    [SerializeField]
    private Transform visual;

    [Header("Particles")]
    [SerializeField]
    private GameObject deathParticle;

    [Header("Audio")]
    [SerializeField]
    [EventRef]
    private string spawnSound;
    [SerializeField]
    [EventRef]
    private string deathSound;

    private void Start() {
        base.Initialize();
    }

    protected override void OnEnable() {
        // Under Bolt this reset is skipped entirely; it runs only offline.
        if (BoltNetwork.IsRunning)
            return;

        originPosition = transform.position;

        visual.gameObject.SetActive(true);
        GetComponent<Collider>().enabled = true;
        timer = 0.0f;
    }

    protected override void OnDisable() {
        if (BoltNetwork.IsClient)
        {
            PlaySound(deathSound);

            Instantiate(deathParticle, transform.position, Quaternion.Euler(0, 0, 0), transform.parent);
            timer = 0.0f;

            TerminateShotInfo();
        }
    }

    private void OnTriggerEnter(Collider other) {
        // this hazard can explode when it touches its own type (same layer). Usually sets true for rolling hazards
        if(other.gameObject.layer == this.gameObject.layer && collideWithSelf)
        {
            DestroyShot(transform.position);
        }
        else if (other.GetComponent<Actor>() != null && BoltNetwork.IsServer // hits players destroying itself and dealing damage
                 || other.gameObject.layer == TagsAndLayersUtil.hazardLayer || other.gameObject.layer == TagsAndLayersUtil.areaOfEffectLayer)
        {
            DestroyShot(transform.position);
        }
    }

    public override void DestroyShot(Vector3 pointOfDestruction) {
        if (OnShotDestroyed != null) { OnShotDestroyed(this); }

        PlaySound(deathSound);

        // Clients play only the sound here. The particle, damage and disabling happen on the
        // server or offline.
        if (!BoltNetwork.IsClient) {
            Instantiate(deathParticle, transform.position, Quaternion.Euler(0, 0, 0), transform.parent);
            DealDamage(transform.position);
            gameObject.SetActive(false);
        }

        timer = 0.0f;

        // to Network
        if(OnShotDestroyed != null) { OnShotDestroyed(this); }
    }

    protected override void DealDamage(Vector3 hitPoint) {
        try
        {
            // Spawns a stun area of impactRadius at the hit point, owned by the shooter.
            DamageManager.Instance.SpawnAreaOfEffect(hitPoint, Hazard.weaponID, hitPoints, owner, Damage.DamageType.STUN,
                false, impactRadius, NetworkDummy, -1);

            if (!NetworkDummy)
            {
                if (OnShotExplode != null) OnShotExplode(hitPoint, originPosition, owner);
            }
        }
        catch (NullReferenceException)
        {
            // baseShot has null references on Bolt Clients
        }
    }

    private void PlaySound(string clip) {
        RuntimeManager.PlayOneShot(clip, transform.position);
    }
}
