/*
 * Decides where an NPC tank aims and when it fires its barrel and addon weapons. Weapon install
 * events copy each slot's settings into a WeaponContainer. Each UpdateBehaviour call searches the
 * target collection for the nearest hittable player per slot and scores it. It then either picks
 * the better slot to aim and fire with or, while the tank steers controllable shots, takes its aim
 * from those shots. Aim is smoothed toward targetAim and passed both to the tank and to every
 * active controlled shot. Controlled-shot inputs are pooled through a queue, and the static
 * allowShooting flag gates all firing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NPCTank_Shooting
{

    /// <summary>
    /// Shared by all NPC tanks. When false, FireBarrel and FireAddon return without firing or
    /// recording the fire time.
    /// </summary>
    public static bool allowShooting = true;

    enum AttackMethod
    {
        NONE,
        BARREL,
        ADDON
    }

    /// <summary>
    /// Added to every weapon's fire rate, and a freshly installed weapon must wait the installation
    /// delay before firing.
    /// </summary>
    private static float globalFireRateAddition = 0.05f;
    private static float globalActionAfterInstallationDelay = 0.6f;

    private TankBehaviour tankBehaviour;
    private TankShooting tankShooting;
    private Transform tankTransform;

    [HideInInspector] public Vector3 AimDirection { get; set; } = Vector3.zero;

    private Vector3 targetAim = Vector3.zero;
    private WeaponContainer currentAddon = new WeaponContainer();
    private WeaponContainer currentBarrel = new WeaponContainer();

    public PowerupType currentAddonType => currentAddon.PowerupType;
    public PowerupType currentBarrelType => currentBarrel.PowerupType;
    public WeaponContainer CurrentAddonInfo => currentAddon;
    public WeaponContainer CurrentBarrelInfo => currentBarrel;

    private float aimLerpSpeed = 15;

    // Target and state data
    private TankBehaviour targetTank;
    private AttackMethod attackMethod = AttackMethod.NONE;
    private Players lookAtTarget = Players.NONE;
    /// <summary>
    /// SetRandomAim re-picks its look target once this many seconds have passed since
    /// lastDirectionChange.
    /// </summary>
    private float timeTillNextDirectionChange = 0;
    private float lastDirectionChange = 0;

    //usefull for controlling shots
    private bool controllingShot = false;
    /// <summary>
    /// Controlled-shot inputs move from the active list to the queue when control is lost and are
    /// reused when control is gained.
    /// </summary>
    private List<NPCTank_ControlledShotInput> activeControllableShots = new List<NPCTank_ControlledShotInput>();
    private Queue<NPCTank_ControlledShotInput> inactiveControllableShotQueue = new Queue<NPCTank_ControlledShotInput>();

    /// <summary>
    /// A copy of the WeaponSettings fields the decision code reads, so settings are read only when
    /// a weapon is installed.
    /// </summary>
    public class WeaponInfo
    {
        public PowerupType powerupType;
        public float range;
        public bool controllable;
        public bool shootsThroughWalls;
        public bool isLobShot;
        public bool aimingNeeded;
        public float fireRate;

        public void SetInfo( WeaponSettings ws )
        {
            SetInfo( ws.powerupType, ws.weaponRange, ws.controllable, ws.shootsThroughWalls, ws.isLobShot, ws.aimingNeeded, ws.fireRate);
        }

        public void SetEmpty()
        {
            // An empty slot gets NONE, zero range and infinite fire rate, so ReadyToFire never
            // passes. aimingNeeded is true so CheckInstantFire also skips it.
            SetInfo( PowerupType.NONE, 0, false, false, false, true, Mathf.Infinity );
        }

        private void SetInfo( PowerupType powerupType, float range, bool controllable, bool shootsThroughWalls, bool isLobShot, bool aimingNeeded, float fireRate )
        {
            this.powerupType = powerupType;
            this.range = range;
            this.controllable = controllable;
            this.shootsThroughWalls = shootsThroughWalls;
            this.isLobShot = isLobShot;
            this.aimingNeeded = aimingNeeded;
            this.fireRate = fireRate;
        }
    }

    public class WeaponContainer
    {
        public WeaponInfo weaponInfo = new WeaponInfo();
        public Players target = Players.NONE;

        private float timeOfLastFire = 0;
        private float timeOfInstallation = 0;

        public PowerupType PowerupType => weaponInfo.powerupType;
        
        /// <summary>
        /// Both cooldowns must pass. Example: fireRate 0.5 and last fire at 10 s means ready after
        /// 10.55 s; an install at 12 s pushes this past 12.6 s.
        /// </summary>
        public bool ReadyToFire => Time.time > timeOfLastFire + weaponInfo.fireRate + globalFireRateAddition && Time.time > timeOfInstallation + globalActionAfterInstallationDelay;

        public void SetWeaponInfo(WeaponSettings ws)
        {
            weaponInfo.SetInfo( ws );
            // Restarts the post-installation delay. SetEmpty leaves the timestamp alone.
            timeOfInstallation = Time.time;
        }

        public void SetEmpty()
        {
            weaponInfo.SetEmpty();
        }

        public void Fire()
        {
            timeOfLastFire = Time.time;
        }
    }

    public NPCTank_Shooting( TankInput tankInput )
    {
        tankShooting = tankInput.TankShooting;
        tankBehaviour = tankInput.TankBehaviour;
        tankTransform = tankInput.transform;

        tankShooting.OnInstallNewAddon += OnInstallNewAddon;
        tankShooting.OnInstallNewBarrelWeapon += OnInstallNewBarrel;

        tankBehaviour.OnDamageTaken += OnDamageTaken;
        tankBehaviour.OnTankDeath += OnTankDeath;


        ControlledShotInput.OnAIGainedControl += OnGainedControlOfShot;
        ControlledShotInput.OnAILostControl += OnLostControlOfShot;
    }


    public void Terminate()
    {
        tankShooting.OnInstallNewAddon -= OnInstallNewAddon;
        tankShooting.OnInstallNewBarrelWeapon -= OnInstallNewBarrel;
        tankBehaviour.OnDamageTaken -= OnDamageTaken;

        ControlledShotInput.OnAIGainedControl -= OnGainedControlOfShot;
        ControlledShotInput.OnAILostControl -= OnLostControlOfShot;
    }

    private void OnInstallNewAddon( string weaponName )
    {
        // The addon slot can be emptied, so a missing weapon resets the cached info instead of
        // reading settings.
        if ( tankShooting.CurrentAddonWeapon.Weapon != null )
        {
            currentAddon.SetWeaponInfo( tankShooting.CurrentAddonWeapon.Weapon.WeaponSetting );
        }
        else
        {
            currentAddon.SetEmpty();
        }
    }

    private void OnInstallNewBarrel(string weaponName)
    {
        // Reads the barrel settings without a null check, so a barrel weapon is expected whenever
        // this event fires.
        currentBarrel.SetWeaponInfo( tankShooting.CurrentBarrelWeapon.Weapon.WeaponSetting );
    }

    private void OnGainedControlOfShot( Players owner, ControllableShot shot )
    {

        // The event is static and raised for every owner, so only shots belonging to this tank's
        // player are taken.
        if ( owner == tankBehaviour.Player)
        {
            NPCTank_ControlledShotInput shotInput = null;
            if ( inactiveControllableShotQueue.Count == 0 )
            {
                shotInput = new NPCTank_ControlledShotInput();
            }
            else
            {
                shotInput = inactiveControllableShotQueue.Dequeue();
            }

            shotInput.Initialize( shot );

            activeControllableShots.Add( shotInput );
            controllingShot = true;
        }
    }

    private void OnLostControlOfShot(Players owner, ControllableShot shot)
    {
        if ( owner == tankBehaviour.Player )
        {
            foreach( NPCTank_ControlledShotInput shotInput in activeControllableShots )
            {
                // Matching is by shot reference. The break right after Remove also stops the
                // foreach, which cannot continue over a list changed during enumeration.
                if ( shotInput.GetControlledShot == shot )
                {
                    shotInput.DeInitialize();
                    activeControllableShots.Remove( shotInput );
                    inactiveControllableShotQueue.Enqueue( shotInput );
                    if ( activeControllableShots.Count == 0 )
                    {
                        controllingShot = false;
                    }
                    break;
                }
            }
            
        }
    }

    /// <summary>
    /// Only the flag is cleared. Active shots stay in the list, so UpdateFinalAim keeps steering
    /// them with the aim DetermineAim now picks.
    /// </summary>
    private void OnDamageTaken( Damage damage )
    {
        // If the tank losts control of it's controllable shots, stop shooting
        controllingShot = false;
    }

    /// <summary>
    /// Re-sets the flag on death if shots are still active, so UpdateBehaviour keeps steering them
    /// after the tank dies.
    /// </summary>
    private void OnTankDeath( TankBehaviour tank )
    {
        if ( activeControllableShots.Count > 0 )
        {
            controllingShot = true;
        }
    }

    public void UpdateBehaviour( NPCTank_TargetCollection targetCollection )
    {

        // Only updates behaviour if alive or still controlling a shot after death
        if ( !tankBehaviour.IsActorDead() )
        {
            // Barrel hit anticipation score
            float barrelHitAntScore = 0f;

            // Addon hit anticipation score
            float addonHitAntScore = 0f;

            // Search for which player is possible to hit, based on the given powerups
            SearchForPossibleShootingOpportunity( currentBarrel.weaponInfo, targetCollection, out currentBarrel.target, out barrelHitAntScore );
            // The out arguments write each slot's chosen target straight into its container, where
            // DetermineAim and CalculateAimCost read it.
            SearchForPossibleShootingOpportunity( currentAddon.weaponInfo, targetCollection, out currentAddon.target, out addonHitAntScore );

            // Check if the tank has gained control over a controllabe addon
            if ( controllingShot )
            {
                UpdateControllingShot( targetCollection );
            }
            // Check which shot has the best anticipation score and start aiming with it
            else
            {
                // Scores are passed by ref because DetermineAim multiplies them by the aim cost in
                // place.
                DetermineAim( targetCollection, ref barrelHitAntScore, ref addonHitAntScore );
            }

            UpdateFinalAim();
        }
        // update controlling bot even after death
        else if ( tankBehaviour.IsActorDead() && controllingShot )
        {
            UpdateControllingShot( targetCollection );
            UpdateFinalAim();
        }
        
    }

    /// <summary>
    /// With several active shots, targetAim ends up as the travel direction of the last one in the
    /// list.
    /// </summary>
    private void UpdateControllingShot( NPCTank_TargetCollection targetCollection )
    {
        foreach ( NPCTank_ControlledShotInput controlledShotInput in activeControllableShots )
        {
            controlledShotInput.UpdateBehaviour( targetCollection );
            targetAim = controlledShotInput.TravelDirection;
        }
    }

    private void UpdateFinalAim()
    {
        // Lerp clamps its factor to 1. At 60 fps the factor is 0.25, closing a quarter of the gap
        // per frame, and at 15 fps or slower the aim snaps.
        AimDirection = Vector3.Lerp( AimDirection, targetAim.normalized, aimLerpSpeed * Time.deltaTime );

        tankBehaviour.SetAimDirection( AimDirection );

        foreach ( NPCTank_ControlledShotInput controlledShotInput in activeControllableShots )
        {
            // Every active controlled shot follows the same smoothed aim as the turret.
            controlledShotInput.Steer( AimDirection );
        }
        
    }

    /// <summary>
    /// Handles three cases: the two slots have different targets, both share one real target, or
    /// neither has a target. Each case ends with CheckInstantFire for weapons that need no aiming.
    /// </summary>
    private void DetermineAim( NPCTank_TargetCollection targetCollection, ref float barrelHitScore, ref float addonHitScore )
    {
        Vector3 currentTurretTargetingPos = tankBehaviour.TankTurret.position;
        // The turret position is flattened to match GetAimDirection, which zeroes the height of
        // the direction it returns.
        currentTurretTargetingPos.y = 0;
        Vector3 currentTurretLookDirection = tankBehaviour.TankTurret.forward;

        // If not targeting same player
        if ( currentBarrel.target != currentAddon.target )
        {
            // Aim cost is based on the angle between the current hit and the current turret direction. 1 is best, 0 is worse.
            float barrelAimCost = CalculateAimCost( targetCollection, currentBarrel.target, currentTurretTargetingPos, currentTurretLookDirection ) ;
            float addonAimCost = CalculateAimCost( targetCollection, currentAddon.target, currentTurretTargetingPos, currentTurretLookDirection );

            // Combines hit score with aim cost to make a better descission
            barrelHitScore *= barrelAimCost;
            addonHitScore *= addonAimCost;

            

            // Prioritizes barrel shots for now (when scores are equal or when the player can't hit one of the targets)
            attackMethod = AttackMethod.NONE;
            // Ties go to the barrel. Example: barrel score 0.6 times aim cost 0.5 gives 0.3,
            // against addon 0.4 times 1 giving 0.4, so the addon wins.
            if ( barrelHitScore >= addonHitScore || currentAddon.target == Players.NONE )
            {
                if ( currentBarrel.target != Players.NONE )
                {
                    attackMethod = AttackMethod.BARREL;
                    targetAim = GetAimDirection( targetCollection, currentBarrel.target, currentTurretTargetingPos );

                    // An aim cost above 0.9 means the turret is within 18 degrees of the target,
                    // since 1 - 18/180 = 0.9.
                    if ( barrelAimCost > 0.9 && AllowFire( currentBarrel ) )
                    {
                        FireBarrel();
                    }
                    
                }
                
            }
            else if  ( addonHitScore >= barrelHitScore || currentBarrel.target == Players.NONE )
            {
                if ( currentAddon.target != Players.NONE )
                {
                    attackMethod = AttackMethod.ADDON;
                    targetAim = GetAimDirection( targetCollection, currentAddon.target, currentTurretTargetingPos );

                    if ( addonAimCost > 0.9 && AllowFire(currentAddon) )
                    {
                        FireAddon();
                    }
                    
                }
            }

            // check if addon or barrel can fire instantly
            CheckInstantFire();
            return;

        }
        // if both barrel and addon targeting the same object
        else if (currentBarrel.target != Players.NONE && currentAddon.target != Players.NONE)
        {
            // Aim cost is based on the angle between the current hit and the current turret direction. 1 is best, 0 is worse.
            float aimCost = CalculateAimCost( targetCollection, currentBarrel.target, currentTurretTargetingPos, currentTurretLookDirection );

            targetAim = GetAimDirection( targetCollection, currentBarrel.target, currentTurretTargetingPos );

            if (aimCost > 0.9f)
            {
                if (AllowFire(currentBarrel))
                {
                    FireBarrel();
                }

                if (AllowFire(currentAddon))
                {
                    FireAddon();
                }
            }

            // check if addon or barrel can fire instantly
            CheckInstantFire();
            return;
        }

        // in case no weapon currently can hit
        if (currentBarrel.target == Players.NONE && currentAddon.target == Players.NONE)
        {
            SetRandomAim( targetCollection, currentTurretTargetingPos );
            CheckInstantFire();
            return;
        }
    }

    /// <summary>
    /// Weapons flagged as needing no aim fire whenever AllowFire passes, with or without a target.
    /// </summary>
    private void CheckInstantFire()
    {
        if ( !currentBarrel.weaponInfo.aimingNeeded )
        {
            if ( AllowFire( currentBarrel ) )
            {
                FireBarrel();
            }
        }

        if ( !currentAddon.weaponInfo.aimingNeeded )
        {
            if ( AllowFire( currentAddon ) )
            {
                FireAddon();
            }
        }
    }

    /// <summary>
    /// A dead tank never fires. A controllable weapon fires only while no controlled shot is
    /// active, so a new shot is not launched over one being steered.
    /// </summary>
    private bool AllowFire( WeaponContainer weapon )
    {
        if (!tankBehaviour.IsActorDead() && weapon.ReadyToFire )
        {
            // If the weapon is controllable and there is no active shot currently, start controlling shots after fire.
            if ( !weapon.weaponInfo.controllable )
            {
                return true;
            }
            else if ( weapon.weaponInfo.controllable && activeControllableShots.Count == 0 )
            {
                return true;
            }
        }

        return false;
    }

    private void FireBarrel()
    {

        if ( !allowShooting )
        {
            return;
        }

        tankShooting.FireBarrelWeapon();

        currentBarrel.Fire();
    }

    private void FireAddon()
    {

        if ( !allowShooting )
        {
            return;
        }

        tankShooting.FireAddonWeapon();

        currentAddon.Fire();
    }

    /// <summary>
    /// Picks a random player from the collection to look at and keeps it for 0.5 to 2 seconds. The
    /// first call picks at once, since both timers start at 0.
    /// </summary>
    private void SetRandomAim( NPCTank_TargetCollection targetCollection, Vector3 currentPosition )
    {
        // If period of seconds has been passed. Sometimes change the lookon tank to look at.
        if ( Time.time > lastDirectionChange + timeTillNextDirectionChange )
        {
            // An empty list would throw.
            lookAtTarget = targetCollection.playersSortedByDistance[UnityEngine.Random.Range( 0, targetCollection.playersSortedByDistance.Count )];
            // Set time since last direction change to current 
            lastDirectionChange = Time.time;
            // Set a randomised new period until direction change, between 0.5 and 2 seconds.
            timeTillNextDirectionChange = UnityEngine.Random.Range( 0.5f, 2f );
        }

        targetAim = GetAimDirection( targetCollection, lookAtTarget, currentPosition );
    }

    /// <summary>
    /// Maps the angle between the turret's facing and the target to a score from 1 to 0. For
    /// example, 90 degrees gives 0.5, and a NONE target gives 0.
    /// </summary>
    private float CalculateAimCost( NPCTank_TargetCollection targetCollection, Players targetPlayer, Vector3 currentTurretPos, Vector3 currentAimDir )
    {
        if ( targetPlayer == Players.NONE )
        {
            return 0;
        }



        Vector3 directionDifference = GetAimDirection(targetCollection, targetPlayer, currentTurretPos);
        float angle = Vector3.Angle( currentAimDir, directionDifference );
        return 1 - angle / 180;
    }



    /// <summary>
    /// Leads the target by one fixed timestep of its velocity. For example, a velocity of (10,0,0)
    /// with a step of 0.02 aims 0.2 units ahead. An unknown target yields the zero vector, which
    /// normalizes to zero.
    /// </summary>
    private static Vector3 GetAimDirection( NPCTank_TargetCollection targetCollection, Players targetPlayer, Vector3 currentTurretPos )
    {
        if ( !targetCollection.GetTargetNonAlloc( targetPlayer, out NPCTank_TargetCollection.TargetInfo targetInfo ) )
        {
            return Vector3.zero;
        }

        Vector3 direction = (targetInfo.target.position + targetInfo.targetVelocity * Time.fixedDeltaTime) - currentTurretPos;
        direction.y = 0;
        return direction;
    }

    

    /// <summary>
    /// Scans players nearest first and stops at the first alive one that is both in range and
    /// hittable, keeping the score IsTargetWithinRange gave it. Every rejected target leaves the
    /// score at 0, so with no match the result is NONE with score 0.
    /// </summary>
    private void SearchForPossibleShootingOpportunity( WeaponInfo weaponInfo, NPCTank_TargetCollection targetCollection, out Players target, out float hitScore )
    {
        // Handles the case where NONE is the highest priority target
        hitScore = 0f;
        target = Players.NONE;

        // If current weapon is invalid
        if ( weaponInfo.powerupType == PowerupType.NONE )
        {
            return;
        }


        NPCTank_TargetCollection.TargetInfo targetInfo = null;

        foreach ( Players player in targetCollection.playersSortedByDistance )
        {
            if ( !targetCollection.GetTargetNonAlloc( player, out targetInfo ) )
            {
                Debug.LogError("Searching for Shooting opportunity - " + player + " target not found");
                continue;
            }

            if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("Searching target " + player.ToString()); }
            
            
            // Do not continue to next target if current target is invalid
            if ( !targetInfo.alive )
            {
                continue;
            }

            if ( IsTargetWithinRange( targetInfo, weaponInfo, out hitScore) )
            {
                if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("Target " + player.ToString() + " is within range"); }

                if ( IsTargetPossibleToHitWithCurrentWeapon( targetInfo, weaponInfo ) )
                {
                    if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("Target " + player.ToString() + "is possible to hit"); }

                    target = player;
                    break;
                }
                else
                {

                    hitScore = 0;

                    
                }
                
            }
        }
    }

    private bool IsTargetWithinRange( NPCTank_TargetCollection.TargetInfo targetInfo, WeaponInfo weaponInfo, out float hitScore )
    {
        hitScore = 0;

        // check if not lob shot and is within range
        if ( !weaponInfo.isLobShot && targetInfo.distanceToTarget < weaponInfo.range )
        {
            if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("NOT! lob shot and target within range: "); }
            hitScore = 1f - targetInfo.distanceToTarget / weaponInfo.range;
            return true;
        }
        // check if lob shot aand is within average range to target
        else if ( weaponInfo.isLobShot && targetInfo.distanceToTarget < weaponInfo.range + 2 && targetInfo.distanceToTarget > weaponInfo.range - 2 )
        {
            if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("Is lob shot and target within range"); }
            // Prioritizes a better difference in distance
            hitScore = 1f - Mathf.Abs( targetInfo.distanceToTarget - weaponInfo.range ) / 2;

            return true;
        }

        return false;
    }

    /// <summary>
    /// A clear view is always enough. Without one, only weapons that shoot through walls or lob can
    /// hit.
    /// </summary>
    private bool IsTargetPossibleToHitWithCurrentWeapon( NPCTank_TargetCollection.TargetInfo targetInfo, WeaponInfo weaponInfo )
    {
        // check if clear view to target
        if ( targetInfo.clearViewToTarget )
        {
            if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("Shooter has clear view to target"); }

            return true;
        }
        else if ( !targetInfo.clearViewToTarget )
        {
            if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("Not clear view to target, checking further"); }

            if ( weaponInfo.shootsThroughWalls || weaponInfo.isLobShot)
            {
                if ( TanknarokDebug.IsLogLevelActive( TanknarokDebug.LogCategory.NPC ) ) { Debug.Log("Shot can be lobbed or shoots through walls"); }

                return true;
            }
        }

        return false;

    }


}
