/*
 * Drives a weapon's visuals from its events: muzzle flashes, FMOD sounds and a barrel scale
 * animation. Initialize must run first, because it finds the Weapon and hooks its activate,
 * deactivate, shoot and stop events. Activate and Deactivate only set the animation direction;
 * each frame the timer moves toward one end, the curve scales the visual root, and the object
 * deactivates itself once fully retracted.
 */
using System.Collections.Generic;
using UnityEngine;

public class TankVisual : MonoBehaviour
{
    [Header("Visual root node")]
    [SerializeField] protected Transform visualRoot;

    [Header("Muzzle Flash")]
    [SerializeField] protected ParticleSystem muzzleFlashPrefab;
    [SerializeField] protected bool useMultipleMuzzleFlashes = true;
    protected List<ParticleSystem> muzzleFlashes = new List<ParticleSystem>();

    protected WeaponSettings weaponSettings;
    protected Weapon connectedWeapon;

    private FMODUnity.StudioEventEmitter emitter;

    [Header("Animation")]
    [SerializeField] private AnimationCurveVariable barrelPopUpAnimation;
    [SerializeField] private float animationDuration = 0.2f;
    private float timer;
    /// <summary>
    /// Either 1 (growing toward animationDuration) or -1 (shrinking toward 0); starts at -1, so a
    /// weapon starts out retracting.
    /// </summary>
    protected int direction = -1;

    public virtual void Initialize()
    {
        connectedWeapon = GetComponent<Weapon>();
        connectedWeapon.OnActivate += Activate;
        connectedWeapon.OnDeactivate += Deactivate;
        connectedWeapon.OnShoot += Shoot;
        connectedWeapon.OnStopShooting += StopShooting;

        weaponSettings = connectedWeapon.WeaponSetting;
        SetUpMuzzleFlashes();

        emitter = GetComponent<FMODUnity.StudioEventEmitter>();

        timer = 0;
        // Applies the curve at time 0 at once, so the barrel starts at its retracted scale before
        // the first Update.
        BarrelAnimation();

        // Weapons that are already active start playing sound and growing right away, not waiting
        // for the next activate event.
        if (connectedWeapon.Active)
        {
            Activate();
        }
    }

    protected virtual void SetUpMuzzleFlashes()
    {
        if (muzzleFlashPrefab == null)
        {
            return;
        }

        Transform spawnPoint = connectedWeapon.SpawnPoint;
        // A single flash sits at the spawn point when it has no children or multiple flashes are
        // turned off; otherwise one flash is created at each child, e.g. a spawn point with three
        // children gets three.
        if (spawnPoint.childCount == 0 || spawnPoint.childCount > 0 && !useMultipleMuzzleFlashes)
        {
            muzzleFlashes.Add(Instantiate(muzzleFlashPrefab, spawnPoint.position, spawnPoint.rotation, transform));
        }
        else
        {
            // More than one muzzle flash
            for (int i = 0; i < spawnPoint.childCount; i++)
            {
                Transform nextSpawnPoint = spawnPoint.GetChild(i);
                muzzleFlashes.Add(Instantiate(muzzleFlashPrefab, nextSpawnPoint.position, nextSpawnPoint.rotation, transform));
            }
        }
    }


    /// <summary>
    /// An object deactivated by CheckGameObjectDeactivation resumes growing here when it is enabled
    /// again while the weapon is active; before Initialize, connectedWeapon is null and nothing
    /// happens.
    /// </summary>
    public void OnEnable()
    {
        if (connectedWeapon != null && connectedWeapon.Active)
        {
            Activate();
        }
    }

    public virtual void Shoot()
    {
        if (weaponSettings.useShootSnd)
        {
            PlaySound(weaponSettings.shootSnd);
        }

        // Enable MuzzleFlash
        foreach (ParticleSystem muzzle in muzzleFlashes)
        {
            muzzle.Play();
        }
    }

    public virtual void StopShooting()
    {
        // Disable MuzzleFlash
        foreach (ParticleSystem muzzle in muzzleFlashes)
        {
            muzzle.Stop();
        }
    }

    public virtual void Activate()
    {
        if (emitter != null && !emitter.IsPlaying())
        {
            emitter.Play();
        }

        direction = 1;

        if (weaponSettings.useInstallSnd)
        {
            PlaySound(weaponSettings.installSnd);
        }
    }

    /// <summary>
    /// A hard reset also zeroes the timer, so the next frame sees direction -1 at time 0 and
    /// deactivates the object without animating.
    /// </summary>
    public virtual void Deactivate(bool hardReset = false)
    {
        if (emitter != null && emitter.IsPlaying())
        {
            emitter.Stop();
        }

        direction = -1;

        if (hardReset)
        {
            ShowHideVisuals(false);
        }

        if (weaponSettings.useUninstallSnd)
        {
            PlaySound(weaponSettings.uninstallSnd);
        }
    }

    protected virtual void PlaySound(string sound)
    {
        FMODUnity.RuntimeManager.PlayOneShot(sound, transform.position);
    }

    protected virtual void Update()
    {
        VisualUpdate();
    }

    protected virtual void VisualUpdate()
    {
        UpdateAnimationTimer();
        BarrelAnimation();
        CheckGameObjectDeactivation();
    }

    /// <summary>
    /// Sets the timer to 0, which gives the start-of-curve scale on the next BarrelAnimation call.
    /// </summary>
    public void ShowHideVisuals(bool value)
    {
        timer = 0;
    }

    protected void UpdateAnimationTimer()
    {
        // With animationDuration 0.2 and 0.05 seconds per frame, a full grow or shrink takes four
        // frames; the clamp keeps the timer in 0 to animationDuration.
        timer += Time.deltaTime * direction;
        timer = Mathf.Clamp(timer, 0, animationDuration);
    }

    protected void BarrelAnimation()
    {
        // Maps the timer to 0 to 1 for the curve; an animationDuration of 0 would divide by zero.
        float normalizedTime = timer / animationDuration;

        float size = barrelPopUpAnimation.Variable.Evaluate(normalizedTime);

        visualRoot.localScale = Vector3.one * size;
    }

    protected void CheckGameObjectDeactivation()
    {
        // Fully retracted weapons turn their object off, which also stops Update until OnEnable or
        // Activate runs again.
        if (direction == -1 && timer == 0)
        {
            gameObject.SetActive(false);
        }
    }
}
