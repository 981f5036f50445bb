/*
 * Drives a beam shot that follows the tank for its anticipation plus active time while a shield
 * makes the tank invincible. Shoot takes the beam from the pool and aims it: the server uses the
 * spawn point, and clients use the rotation given to SetHyperBeamRotation. Shoot then raises the
 * shield and sets runHyperbeamBehaviour, so Update calls HyperBeamBehaviour each frame. That loop
 * shifts and turns the beam by the tank's movement and turret yaw, applies recoil stun and changes
 * turn speed, then ends in StopShooting.
 */
using UnityEngine;

/// <summary>
/// Hyper Beam Cannon Behaviour. Gives shield and fires beam.
/// </summary>
public class WC_HyperBeam : Weapon
{
    [SerializeField]
    private float shieldExpandDuration = 0.2f;

    /// <summary>
    /// Current pooled beam, set in Shoot and cleared in StopShooting, so null means no beam is
    /// running.
    /// </summary>
    private SC_HyperBeam        hyperBeam               = null;
    [Header("Shield")]
    [SerializeField]
    private ParticleSystem      shieldParticles         = null;
    [SerializeField]
    private MeshRenderer        shieldVisual            = null;
    [SerializeField]
    private AnimationCurveVariable shieldExpandCurve    = null;
    [SerializeField]
    private float               aimingTurnSpeedMultiplier= 0f;
    [SerializeField]
    private float               activeTurnSpeedMultiplier= 0.2f;

    private float               duration                = 3f;
    private float               timer                   = 0f;

    private float               shieldTimer             = 0f;
    private bool                activateShield          = false;
    private bool                runHyperbeamBehaviour   = false;
    private bool                anticipating            = true;

    private Quaternion          clientStartingRotation  = Quaternion.identity;
    /// <summary>
    /// Last tank position and turret euler angles seen, so each frame the beam moves only by the
    /// change since the previous frame.
    /// </summary>
    private Vector3             pastPosition            = Vector3.zero;
    private Vector3             pastRotation            = Vector3.zero;

    private Vector3             originalShieldScale     = Vector3.one;
    private Quaternion          rotationToSnapTo        = Quaternion.identity;

    private float               t                       = 0f;


    public System.Action<int, Quaternion> OnHyperBeamActivation = null;

    private void Update()
    {

        if (runHyperbeamBehaviour)
        {
            HyperBeamBehaviour();
        }

         // Expand: shieldTimer counts up to shieldExpandDuration while the curve input goes from 0
         // to 1; with 0.2 s, after 0.1 s the scale is originalShieldScale times the curve at 0.5.
         if (activateShield && shieldTimer < shieldExpandDuration)
        {
            shieldTimer += Time.deltaTime;
            t = shieldExpandCurve.Variable.Evaluate(shieldTimer / shieldExpandDuration);
            shieldVisual.transform.localScale = originalShieldScale * t;
        }
        else if (!activateShield && shieldTimer > 0f)
        {
            // Shrink: DeactivateShield starts shieldTimer at shieldExpandDuration and it counts
            // down, so the curve input 1 - shieldTimer/shieldExpandDuration rises from 0.
            shieldTimer -= Time.deltaTime;
            t = shieldExpandCurve.Variable.Evaluate(1 - shieldTimer / shieldExpandDuration);
            shieldVisual.transform.localScale = originalShieldScale * t;
        }
    }
    private void OnDisable()
    {
        if (runHyperbeamBehaviour)
        {
            runHyperbeamBehaviour = false;
        }

        // Update no longer runs once disabled, so a live beam is ended here and turn speed, stun
        // and readiness are reset through StopShooting.
        shieldVisual.transform.localScale = Vector3.zero;
        shieldVisual.enabled = false;

        tankBehaviour.SetTurnSpeedMultiplier(1f);
        StopShooting(owner);
    }

    public void SetHyperBeamRotation(Quaternion rotation)
    {
        // Kept for the next client Shoot; if a beam is already live, beam and turret snap to it
        // and the past values are reset so the snap is not applied again as a delta.
        clientStartingRotation = rotation;

        if (hyperBeam != null)
        {
            hyperBeam.transform.rotation = rotation;
            tankBehaviour.TankTurret.eulerAngles = rotation.eulerAngles;
            pastRotation = rotation.eulerAngles;
            hyperBeam.transform.position = FixedSpawnPoint;
            pastPosition = tankBehaviour.transform.position;
        }
    }

    public override void Initialize(TankPropertiesContent tankProperties, int weaponID)
    {
        // Read before any expand or shrink has rescaled the mesh; this is the full size the curve
        // value multiplies.
        originalShieldScale = shieldVisual.transform.localScale;

        base.Initialize(tankProperties, weaponID);
    }


    public override void Activate()
    {
        shieldVisual.enabled = false;
        base.Activate();
    }

    public override void Deactivate(bool force = false)
    {
        base.Deactivate(force);
        
        if (runHyperbeamBehaviour)
        {
            runHyperbeamBehaviour = false;
        }

        tankBehaviour.SetTurnSpeedMultiplier(1f);
    }


    public override void Shoot(Players player, bool networkDummy = false)
    {
        anticipating = true;
        pastPosition = tankBehaviour.transform.position;

        // During anticipation turning uses aimingTurnSpeedMultiplier (0 by default, so the turret
        // holds still); HyperBeamBehaviour swaps in activeTurnSpeedMultiplier once anticipation
        // ends.
        tankBehaviour.SetTurnSpeedMultiplier(aimingTurnSpeedMultiplier);

        timer = 0f;
        readyToFire = false;

        // The correct angle is set shortly after. Here we need
        // something if UpdateShot is called before the actual beam angle was set 
        // (when the shot is fired in the scene)
        BaseShot shot = GetPoolObject<BaseShot>(networkDummy);
        shot.transform.position = FixedSpawnPoint;
        hyperBeam = (SC_HyperBeam)shot;
        duration = hyperBeam.AnticipationDuration + hyperBeam.ActiveDuration;

        Quaternion rot = Quaternion.LookRotation(spawnPoint.transform.forward);

        //Update the beam's rotation to fit with the current scene
        if (BoltNetwork.IsServer)
        {
            shot.transform.rotation = rot;
            pastRotation = rot.eulerAngles;
        }
        else if (BoltNetwork.IsClient)
        {
            shot.transform.rotation = clientStartingRotation;
            pastRotation = clientStartingRotation.eulerAngles;
        }

        shot.Owner = owner;
        shot.gameObject.SetActive(true);

        // Only the server announces the start, passing the owner as an int and its own spawn-point
        // rotation.
        if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
        {
            OnHyperBeamActivation?.Invoke((int)owner, rot);
        }

        ActivateShield();
        hyperBeam.Activate();
        runHyperbeamBehaviour = true;

        OnShoot?.Invoke();
    }


    private void HyperBeamBehaviour(bool networkDummy = false)
    {
        if (timer < duration)
        {
            timer += Time.deltaTime;

            // The anticipating flag makes the switch to the active turn speed happen once per
            // shot.
            if (timer >= hyperBeam.AnticipationDuration && anticipating)
            {
                anticipating = false;
                tankBehaviour.SetTurnSpeedMultiplier(activeTurnSpeedMultiplier);
            }

            //Simulate attached to parent without actually beeing attached. This way we dont get any jitter issues
            if (pastPosition != tankBehaviour.transform.position)
            {
                hyperBeam.transform.position += (tankBehaviour.transform.position - pastPosition);
            }

            pastPosition = tankBehaviour.transform.position;

            if (pastRotation != tankBehaviour.TankTurret.eulerAngles)
            {
                // Turns by the yaw change only; a wrap such as 359 to 1 gives -358 degrees, which
                // ends at the same orientation as +2.
                hyperBeam.transform.RotateAround(tankBehaviour.TankTurret.position, Vector3.up, tankBehaviour.TankTurret.eulerAngles.y - pastRotation.y);
            }

            pastRotation = tankBehaviour.TankTurret.eulerAngles;

            tankBehaviour.Stun(weaponSettings.recoil);
            hyperBeam.UpdateShot(timer);
        }
        else
        {
            // Once timer reaches duration the loop turns itself off, drops the shield and returns
            // the weapon to ready.
            runHyperbeamBehaviour = false;
            DeactivateShield();
            StopShooting(owner);
        }
    }

    private void StopShooting(Players owner, bool networkDummy = false)
    {
        // CoolDown runs only for a beam still active in the hierarchy; hyperBeam is cleared either
        // way, so a later call skips it.
        if(hyperBeam != null && hyperBeam.gameObject.activeInHierarchy)
        {
            hyperBeam.CoolDown();
        }

        hyperBeam = null;

        tankBehaviour.SetTurnSpeedMultiplier(1f);
        tankBehaviour.ResetStun();

        readyToFire = true;

        base.StopShooting();
    }

    private void ActivateShield()
    {
        shieldTimer = 0;
        activateShield = true;
        tankBehaviour.SetInvincibilityTimer(duration);
        shieldVisual.enabled = true;
        shieldParticles.Play();
    }

    private void DeactivateShield()
    {
        shieldTimer = shieldExpandDuration;
        activateShield = false;
        shieldVisual.enabled = false;
    }
}
