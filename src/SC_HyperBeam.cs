/*
 * Drives a charged beam through anticipation, active and cooldown phases. Activate plays the
 * anticipation effect; the caller then feeds elapsed time to UpdateShot. Once anticipationDuration
 * is reached, UpdateShot switches on the beam, sound, scorch painting, screen effect and damage
 * collider, and it shakes the screen on every call after that. CoolDown ends these effects and
 * Update then runs the cooldown. Damage comes from trigger-stay events on the interactable
 * collider.
 */
using UnityEngine;
using FMODUnity;

public class SC_HyperBeam : BaseShot{
    
    [Header("Damage Collider")]
    [SerializeField]
    private Transform damageCollider;

    [Header("Particles")]
    [SerializeField]
    private ParticleSystem anticipationParticle;
    [SerializeField]
    private ParticleSystem beamParticle;

    [Header("Duration")]
    [SerializeField]
    private float anticipationDuration = 1f;
    [SerializeField]
    private float activeDuration = 3f;
    [SerializeField]
    private float cooldownDuration = 1f;

    public float AnticipationDuration { get { return anticipationDuration; } }
    public float ActiveDuration { get { return activeDuration; } }
    public float CooldownDuration { get { return cooldownDuration; } }

    [Header("Scorchmark")]
    [SerializeField]
    private SplatTexturePainter scorchmarkPainter;

    [Header("Sound")]
    [SerializeField]
    [EventRef]
    private string beamSnd;

    private bool active = false;
    private float cooldownTimer = 0f;
    private bool coolingDown = false;

    [SerializeField]
    private InteractableCollider interactableCollider;

    public override void Initialize()
    {
        damageCollider.GetComponent<Collider>().enabled = false;
        initialized = true;
        // Subscribed here and removed in OnDestroy; each trigger-stay call deals damage at the
        // other collider's position.
        interactableCollider.OnTriggerStayEvent += SolveInteraction;
    }

    protected override void OnEnable()
    {
        damageCollider.GetComponent<Collider>().enabled = false;

        // Flags are cleared on each enable, so a pooled beam restarts in the anticipation phase.
        if (active)
        {
            active = false;
        }

        if (coolingDown)
        {
            coolingDown = false;
        }

        base.OnEnable();
    }

    private void OnDestroy()
    {
        interactableCollider.OnTriggerStayEvent -= SolveInteraction;
    }

    private void SolveInteraction(InteractableCollider ic, Collider other)
    {
        DealDamage(other.transform.position);
    }

    public void Activate()
    {
        active = false;

        anticipationParticle.Play();
    }

    public void UpdateShot(float timer)
    {

        if (active)
        {

            ScreenShaker.AddTrauma(1f);
            return;
        }

        if (!active && !coolingDown)
        {

            // timer is a value parameter, so this increment lasts only for this call and the
            // caller must pass the accumulated time. With anticipationDuration 1, passing 0.95
            // during a 0.06 frame gives 1.01 and activates the beam.
            timer += Time.deltaTime;

            if (timer >= anticipationDuration)
            {
                active = true;
                RuntimeManager.PlayOneShot(beamSnd, transform.position);
                beamParticle.Play();
                scorchmarkPainter.SetActive(true);
                SuperWeaponPPPEffect.InitializeEffect(SuperWeaponPPPEffect.EffectType.HyperBeam, this, 5f);
                damageCollider.GetComponent<Collider>().enabled = true;
            }
        }
        else if (coolingDown)
        {

            cooldownTimer += Time.deltaTime;

            if (cooldownTimer >= cooldownDuration)
            {
                coolingDown = false;
                this.gameObject.SetActive(false);
                OnShotDestroyed?.Invoke(this);
            }
        }
    }

    /// <summary>
    /// Stops damage and effects; Update then counts cooldownDuration through UpdateShot before
    /// disabling the object and raising OnShotDestroyed, as the weapon lets go of the beam here.
    /// </summary>
    public void CoolDown()
    {
        scorchmarkPainter.SetActive(false);
        damageCollider.GetComponent<Collider>().enabled = false;

        SuperWeaponPPPEffect.EndEffect(this);

        cooldownTimer = 0f;
        active = false;
        coolingDown = true;
    }

    private void Update()
    {
        if (coolingDown)
        {
            // Passing 0 does nothing here, because the anticipation branch is skipped while
            // coolingDown is set.
            UpdateShot(0f);
        }
    }
}
