/*
 * Aims an ion cannon strike with a detached marker particle that moves toward a point on the
 * weapon's forward ray, and the cannon follows it. Assigning IonCannon arms the weapon. Update
 * then eases the marker toward the ray's hit or range end each frame, and the server pushes that
 * point to the cannon. Shoot locks in the last point, stops aiming and announces it.
 * SetAnticipationPosition applies a position from elsewhere, which the server checks against its
 * own aim.
 */
using UnityEngine;
using FMODUnity;

/// <summary>
/// Ion Cannon Behaviour.Uses a particle system to aim it and the ion cannon prefab
/// will follow that position. 
/// </summary>
public class WC_IonCannon : Weapon
{
    [SerializeField]
    private ParticleSystem      anticipationParticle    = null;
    [SerializeField]
    private LayermaskVariable   layerMask               = null;
    private SC_IonCannonBehaviour ionCannon             = null;

    [SerializeField]
    private float               range                   = 10f;

    private Vector3             newPosition             = Vector3.zero;
    private Vector3             finalPosition           = Vector3.zero;
    private Ray                 ray;
    private RaycastHit          hit;
    /// <summary>
    /// Set by Shoot to stop aiming in Update; reset when a new cannon is assigned.
    /// </summary>
    private bool                activated               = false;

    public Vector3 FinalPosition
    {
        get
        {
            return finalPosition;
        }
    }


    public System.Action<Vector3> OnActivateIonCannon = null;
    public SC_IonCannonBehaviour IonCannon
    {
        get
        {
            return ionCannon;
        }
        // Assigning a cannon is what makes the weapon ready to fire; Activate leaves readyToFire
        // false while no cannon is set.
        set
        {
            ionCannon = value;
            readyToFire = true;
            activated = false;
            ionCannon.Activate();
        }
    }

    public bool Initialized { get; set; }

    [SerializeField]
    private StudioEventEmitter audioSource;

    public override void Activate()
    {
        Initialized = false;

        base.Activate(); 

        if(ionCannon == null)
            readyToFire = false;        

        if(audioSource == null)
            audioSource = GetComponent<StudioEventEmitter>();

        audioSource.Play();

        // Detached so the marker stays where it is aimed instead of moving with the tank, then
        // given unit scale.
        anticipationParticle.transform.parent = null;
        anticipationParticle.transform.localScale = Vector3.one;
        anticipationParticle.Play();
    }


    private void Update()
    {

        if (ionCannon != null && activated == false)
        {
            ray = new Ray(transform.position, transform.forward);

            Vector3 raycastFinalPos = transform.position + transform.forward * range;

            if (Physics.Raycast(ray, out hit, range, layerMask.Variable))
            {
                // Stops half a unit short of the hit, back toward the weapon: from the origin, a
                // hit at (0,0,6) gives (0,0,5.5).
                raycastFinalPos = hit.point + ((transform.position - hit.point).normalized / 2);
            }            

            // Covers about a third of the remaining distance per frame at 60 fps (1/60 × 20); Lerp
            // clamps the factor at 1, so at 20 fps or slower the marker jumps straight to the
            // target.
            newPosition = Vector3.Lerp(anticipationParticle.transform.position, raycastFinalPos, Time.deltaTime * 20);

            if(BoltNetwork.IsServer)
                ionCannon.SetTransformation(newPosition);

            // The controlling side shows its own aim; other sides show where the cannon actually
            // is.
            if (ionCannon.UnderMyControl)
                anticipationParticle.transform.position = newPosition;
            else
                anticipationParticle.transform.position = ionCannon.transform.position;
        }
    }

    public override void Shoot(Players player, bool networkDummy = false)
    {
        if (ionCannon != null && !hasFired)
        {
            activated = true;
            audioSource.Stop();

            if (ionCannon.UnderMyControl)
            {
                // Only the controlling side fixes the final point from its last aimed position and
                // broadcasts it.
                finalPosition = newPosition;
                anticipationParticle.transform.position = finalPosition;
                anticipationParticle.Stop();
                ionCannon.SetTransformation(finalPosition);
                OnActivateIonCannon?.Invoke(finalPosition);
            }

            ionCannon.Owner = owner;

            IonCannon.StartAnticipation();

            base.Shoot(player, networkDummy);
        }
    }

    public override void Deactivate(bool force = false)
    {
        // Only deactivate the weapons if it hasn't been fired
        // (Knockback may deactivate weapons and we want the ion cannon to be fired
        //  by the server if that happen)
        if (hasFired == false || force)
        {
            if (ionCannon != null && BoltNetwork.IsServer)
            {
                ionCannon.Deactivate();
                ionCannon = null;
            }
            anticipationParticle.Stop();
            audioSource.Stop();
        }

        base.Deactivate(force);
    }

    public override void StopShooting()
    {        
        base.StopShooting();
    }

    public void SetAnticipationPosition(Vector3 position)
    {
        if (ionCannon == null)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            {
                Debug.LogError("Ion Cannon is null when starting anticipation");
            }
            return;
        }

        if (ionCannon.UnderMyControl == false || BoltNetwork.IsServer)
        {
            anticipationParticle.transform.position = position;
            anticipationParticle.Stop();
        }

        // The server accepts a received position within twice the range of its own aim and
        // otherwise keeps finalPosition; with range 10, anything more than 20 units away is
        // replaced.
        if (BoltNetwork.IsServer && Vector3.Distance(newPosition, position) <= range * 2)
        {
            ionCannon.SetTransformation(position);
            
        }
        else if (BoltNetwork.IsServer)
        {
            ionCannon.SetTransformation(finalPosition);
        }
    }
}
