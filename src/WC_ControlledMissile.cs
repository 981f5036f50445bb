/*
 * Manages the controlled missile weapon and the dummy missile shown on the tank before launch.
 * Activate attaches and shows the dummy, Shoot detaches it from the tank and clears the missile
 * reference, and assigning Missile marks the weapon ready and hides the dummy again. Deactivate
 * before firing, or when forced, clears the missile on the server and hides and reattaches the
 * dummy. Tank death does the same for the dummy through an event subscribed in Initialize and
 * removed in OnDestroy.
 */
using UnityEngine;

public class WC_ControlledMissile : Weapon
{
	[Header("Controlled Missile Spesific")]
	[SerializeField] private ControlledMissileDummy dummyMissile;
    [SerializeField] private Transform visualRoot;
    [SerializeField] private TankPropertiesList tanksList;

    private SC_ControlledMissileBehaviour missile;
    private Vector3 missileScale;

    private float targetHeight = 0.7f;

    public SC_ControlledMissileBehaviour Missile
    {
        get
        {
            return missile;
        }
        set
        {
            missile = value;

            // A newly assigned missile makes the weapon ready to fire and puts the dummy back in
            // its resting place.
            readyToFire = true;
            if (dummyMissile != null)
            {
                dummyMissile.Deactivate();
                ResetDummyTransform();
            }

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                Debug.Log("<color=magenta>Controlled Missile set for </color>" + owner);
        }
    }

    public bool Initialized { get; set; }

    public override void Initialize(TankPropertiesContent tankProperties, int weaponID)
    {
        base.Initialize(tankProperties, weaponID);

        tankBehaviour.OnTankDeath += DeactivateOnTankDeath;
    }

    void OnDestroy()
    {
        tankBehaviour.OnTankDeath -= DeactivateOnTankDeath;
    }

    void OnDisable()
    {
        // Resetting here keeps an active dummy from staying wherever it was left when the weapon
        // is disabled.
        if (dummyMissile.gameObject.activeInHierarchy)
            ResetDummyTransform();
    }

    public override void Activate()
    {
        Initialized = false;
        readyToFire = true;
        if (dummyMissile != null)
        {
            // A dummy left without a parent by Shoot is reattached before being initialized for
            // this owner.
            if (dummyMissile.transform.parent == null)
                ResetDummyTransform();

            dummyMissile.Initialize(owner, tanksList);
            dummyMissile.Activate();
        }
        base.Activate();

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            Debug.Log("Activate Controlled Missile Weapon");
    }

    public override void Shoot(Players player, bool networkDummy = false)
    {
        if (dummyMissile != null)
            dummyMissile.transform.parent = null;

        missile = null;

        base.Shoot(player, networkDummy);
    }

    void SetMissileTransform()
    {
        missile.transform.position = spawnPoint.position;
        missile.transform.rotation = transform.rotation;
    }

    public void ResetDummyTransform()
    {
        dummyMissile.transform.parent = visualRoot;
        // Rests the dummy 0.15 units above the visual root, with the weapon's world rotation and
        // unit scale.
        dummyMissile.transform.localPosition = new Vector3(0, 0.15f, 0);
        dummyMissile.transform.rotation = transform.rotation;
        dummyMissile.transform.localScale = Vector3.one;
    }

    public override void Deactivate(bool force = false)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
            Debug.Log("WC_ControlledMissile.Deactivate();");

        // Both operands are evaluated; with plain bools this acts as an ordinary or.
        if (!hasFired | force)
        {
            // Only the server drops its missile reference here.
            if (missile != null && BoltNetwork.IsServer)
            {
                missile = null;
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                    Debug.Log("<color=red>missile = null</color>");
            }

            if (dummyMissile != null)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.WEAPON))
                    Debug.Log("<color=red>ControlledMissile -> Force Deactivate</color>");
                dummyMissile.Deactivate();
                dummyMissile.gameObject.SetActive(false);
                ResetDummyTransform();
            }
        }
        
        base.Deactivate(force);
    }

    void DeactivateOnTankDeath(TankBehaviour tank)
    {
        if(dummyMissile != null)
        {
            dummyMissile.Deactivate();
            dummyMissile.gameObject.SetActive(false);
            ResetDummyTransform();
        }
    }

    public override void StopShooting()
    {
        base.StopShooting();
    }
}
