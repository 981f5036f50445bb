/*
 * Drives an NPC tank's movement by choosing a strategy, asking an A* Seeker for a path and
 * steering along its waypoints. Each UpdateBehaviour call walks the current path to set a movement
 * direction, scales it by Perlin noise and hands it to the tank. Once the randomized re-path
 * interval has passed, it calls CalculatePath, which re-decides the strategy and starts a new
 * request. Results come back through PathCalculationComplete, which swaps in the path and resets
 * the waypoint index. Taking damage, or installing a weapon while collecting, switches the tank
 * back to random wandering.
 */
using Pathfinding;
using System;
using UnityEngine;

public class NPCTank_Movement
{

    /// <summary>
    /// DecideMovementStrategy only selects COLLECTING_POWERUP or CHASE, and fallbacks select
    /// RANDOM. Neither ChangeMovementStrategy nor CalculatePath starts a path for EVADE.
    /// </summary>
    enum MovementBehaviour
    {
        RANDOM,
        CHASE,
        EVADE,
        COLLECTING_POWERUP
    }

    




    private MovementBehaviour movementStrategy = MovementBehaviour.RANDOM;

    // Path calculation
    private Seeker pathSeeker = null;

    // Tank input data
    private TankBehaviour tankBehaviour = null;
    private TankShooting tankShooting = null;
    private Transform tankTransform = null;

    [HideInInspector] public Vector3 MovementDirection { get; set; } = Vector3.zero;

    // Path info
    private Path path = null;
    /// <summary>
    /// Seconds between re-path requests. After every CalculatePath it is reset to
    /// updatePathFrequenceMin plus a random 0 to 2, so while chasing it falls between 1 and 3
    /// seconds.
    /// </summary>
    private float updatePathFrequence = 0f;
    // Default min freq
    private float updatePathFrequenceDefaultMin = 2;
    // Chase min frequence
    private float updatePathFrequenceWhenChasingMin = 1;
    /// <summary>
    /// Stays 0 until a strategy is chosen, so the first interval worked out in the constructor is
    /// only the random 0 to 2 seconds.
    /// </summary>
    private float updatePathFrequenceMin = 0;
    private float updatePathFrequenceRandomOffset = 2;
    /// <summary>
    /// A value of 0 means no path has been requested yet, and UpdateBehaviour treats that as an
    /// immediate trigger.
    /// </summary>
    private float timeOfLastPath = 0f;
    private int currentWaypoint = 0;
    /// <summary>
    /// Set once the last waypoint is reached so CalculatePath is triggered only once per path;
    /// PathCalculationComplete clears it.
    /// </summary>
    private bool reachedEndOfPath = false;
    /// <summary>
    /// A waypoint counts as reached when the tank is closer than this many units.
    /// </summary>
    private float nextWaypointDistance = 3f;

    // How strongly we aim at our destination, thus obtaining some extra randomness
    private float aimStrength = 100;



    // Additional info
    NPCTank_PowerupCollection powerupCollection;
    NPCTank_Shooting shootingBehaviour;
    NPCTank_TargetCollection targetCollection;
    /// <summary>
    /// Chosen by DecideMovementStrategy and kept while the strategy stays CHASE. CalculatePath
    /// drops back to RANDOM once it is null or dead.
    /// </summary>
    NPCTank_TargetCollection.TargetInfo chaseTarget;

    /// <summary>
    /// The tank's TankBehaviour must carry a Seeker component, because every path request goes
    /// through pathSeeker.
    /// </summary>
    public NPCTank_Movement( TankInput tankInput, NPCTank_Shooting shootingBehaviour, NPCTank_TargetCollection targetCollection )
    {
        
        tankBehaviour = tankInput.TankBehaviour;
        tankShooting = tankInput.TankShooting;
        tankTransform = tankInput.gameObject.transform;

        this.shootingBehaviour = shootingBehaviour;
        this.targetCollection = targetCollection;

        tankBehaviour.OnDamageTaken += OnDamageTaken;
        tankShooting.OnInstallNewWeapon += OnInstallNewWeapon;
        

        pathSeeker = tankBehaviour.GetComponent<Seeker>();
        powerupCollection = new NPCTank_PowerupCollection( tankInput );

        updatePathFrequence = updatePathFrequenceDefaultMin;
        CalculateUpdateFrequency();

    }

    public void Terminate()
    {
        powerupCollection.Terminate();
    }

    public void UpdateBehaviour( NPCTank_TargetCollection targetCollection)
    {
        // The path is walked first so the direction applied below belongs to this frame's
        // position.
        TraversePath();

        // The movement direction is set to hover around close to 1.
        // By multiplying a perlinNoise between 0.5 - 1.5 we get a much more interesting movement of the tanks.
        float perlinMovementMultiplier = Mathf.PerlinNoise( tankTransform.position.x, tankTransform.position.z ) + 0.5f;
        tankBehaviour.SetMovementDirection( MovementDirection * perlinMovementMultiplier );



        // Checked after steering, so a new request uses the position the tank has now.
        if ( Time.time > timeOfLastPath + updatePathFrequence || timeOfLastPath == 0 )
        {
            CalculatePath();
        }
    }

    /// <summary>
    /// Collecting a powerup takes priority whenever the addon slot is empty, the barrel is MAIN and
    /// any spawn is registered. Otherwise a tank that is not already chasing picks the first alive
    /// player in playersSortedByDistance. Because RANDOM is left for CHASE as soon as an alive
    /// target exists, random wandering after damage usually lasts only until the next
    /// CalculatePath.
    /// </summary>
    private void DecideMovementStrategy( NPCTank_TargetCollection targetCollection )
    {

        

        // PowerupExists only means a spawn is registered. If none holds a powerup,
        // StartCollectPowerupPath falls back to RANDOM.
        if ( movementStrategy != MovementBehaviour.COLLECTING_POWERUP && shootingBehaviour.currentAddonType == PowerupType.NONE && shootingBehaviour.currentBarrelType == PowerupType.MAIN && powerupCollection.PowerupExists )
        {
            ChangeMovementStrategy( MovementBehaviour.COLLECTING_POWERUP );
            return;
        }

        // If not currently collecting powerup or not chasing other tank
        if ( movementStrategy != MovementBehaviour.COLLECTING_POWERUP && movementStrategy != MovementBehaviour.CHASE )
        {
            foreach (Players player in targetCollection.playersSortedByDistance)
            {
                if ( targetCollection.targets[player].alive )
                {
                    chaseTarget = targetCollection.targets[player];
                    ChangeMovementStrategy( MovementBehaviour.CHASE );
                    return;
                }
            }
        }
        


    }

    // Decoupling from strategies, so we can easily customice the desired behaviour
    private void ChangeMovementStrategy( MovementBehaviour movementStrategy )
    {

        // Every switch except EVADE starts a path at once, along with the matching minimum re-path
        // interval.
        this.movementStrategy = movementStrategy;

        switch ( movementStrategy )
        {
            case MovementBehaviour.COLLECTING_POWERUP:
                // an extra update needs to be calculate in order to make sure the shooting behaviour have already updated
                // the bot's loadout, before deciding where to collect the next powerup
                powerupCollection.UpdateBehaviour();
                updatePathFrequenceMin = updatePathFrequenceDefaultMin;
                StartCollectPowerupPath();
                return;
            case MovementBehaviour.CHASE:
                updatePathFrequenceMin = updatePathFrequenceWhenChasingMin;
                StartChasePath();
                return;
            case MovementBehaviour.RANDOM:
                updatePathFrequenceMin = updatePathFrequenceDefaultMin;
                StartRandomPath();
                return;
            case MovementBehaviour.EVADE: break;
            default: break;
        }
    }

    private void CalculateUpdateFrequency()
    {
        //updateRate =              fixed min value +  random value between 0 and the offset
        updatePathFrequence = updatePathFrequenceMin + UnityEngine.Random.Range( 0f, updatePathFrequenceRandomOffset );
    }


    private void CalculatePath()
    {

        DecideMovementStrategy( targetCollection );
        // When DecideMovementStrategy has just switched strategy, ChangeMovementStrategy has
        // already started a path, and this switch starts a second request for the same strategy.
        switch ( movementStrategy )
        {
            case MovementBehaviour.CHASE:
                if ( chaseTarget == null || !chaseTarget.alive )
                {
                    // Switching to RANDOM starts a random path straight away.
                    ChangeMovementStrategy( MovementBehaviour.RANDOM );
                }
                else
                {
                    StartChasePath();
                }
                break;
            case MovementBehaviour.COLLECTING_POWERUP:
                StartCollectPowerupPath();
                break;
            case MovementBehaviour.RANDOM:
                StartRandomPath();
                break;
            default: break;
        }

        // Runs after every CalculatePath, including the retries started from a failed path
        // callback.
        CalculateUpdateFrequency();
    }

    private void StartCollectPowerupPath()
    {
        // The nearest-first order comes from the powerup list's last sort, which runs only on
        // entering COLLECTING_POWERUP. Later re-paths reuse that order as the tank moves.
        if ( powerupCollection.GetClosestAvailable( out Vector3 closestAvailable ) )
        {
            // Set only on success. A failed lookup leaves the timestamp to the random path that
            // replaces it.
            timeOfLastPath = Time.time;
            pathSeeker.StartPath( tankTransform.position, closestAvailable, PathCalculationComplete );
            return;
        }
        ChangeMovementStrategy( MovementBehaviour.RANDOM );
    }

    private void StartChasePath()
    {
        
        Vector3 targetMovementDirection = CalculateChaseTargetPosition();

        pathSeeker.StartPath( tankTransform.position, targetMovementDirection, PathCalculationComplete );


        timeOfLastPath = Time.time;
    }

    private void StartRandomPath()
    {
        // The random path object already holds its start point from RandomPath.Construct, so only
        // the path and callback are passed.
        pathSeeker.StartPath( FindRandomPath(), PathCalculationComplete );
    }

    /// <summary>
    /// Picks a spot about one weapon range short of the target on the tank's side, with jitter.
    /// Example: tank at the origin, target at (20,0,0), range 10, angle 0, zero offset. The
    /// direction is (1,0,0), the extension is (-10,0,0) and the result is (10,0,0).
    /// </summary>
    private Vector3 CalculateChaseTargetPosition()
    {

        // first calculate the range of the currently selected and active barrel tile

        float currentBarrelRange = shootingBehaviour.CurrentBarrelInfo.weaponInfo.range;

        if ( currentBarrelRange == Mathf.Infinity )
        {
            // The integer overload of Random.Range excludes its maximum, so an infinite range
            // becomes a whole number from 8 to 15.
            currentBarrelRange = UnityEngine.Random.Range( 8, 16 );
        }

        // offset the range to the point of where a tank ever wants to go 

        float halfBarrelRange = currentBarrelRange * 0.5f; 

        Vector3 randomOffset = UnityEngine.Random.insideUnitSphere * halfBarrelRange;
        // Flattening the sphere sample keeps the offset horizontal with a length of at most half
        // the range.
        randomOffset.y = 0;




        // Move back and a random angle of target
        Quaternion angle = Quaternion.Euler( 0, UnityEngine.Random.Range( -90, 90 ), 0 );

        // Target direction in relation to the current target
        Vector3 pathTargetToTank = (chaseTarget.target.position - tankBehaviour.transform.position).normalized;

        // Rotating by -90 to 89 degrees spreads the approach point over the half-plane facing the
        // tank.
        pathTargetToTank = angle * pathTargetToTank;

        // Pushes the offset a further half of its own length along the rotated direction, away
        // from the tank side.
        randomOffset += pathTargetToTank * ( randomOffset.magnitude * 0.5f );

        Vector3 extendedChaseDirection = -pathTargetToTank * currentBarrelRange;

        return chaseTarget.target.position + extendedChaseDirection + randomOffset;
    }

    private Pathfinding.Path FindPowerupPath()
    {

        return null;
        
    }

    private Pathfinding.Path FindChasePath()
    {
        return null;
        
    }

    private Pathfinding.Path FindEvadePath()
    {
        return null;
    }


    /// <summary>
    /// Builds a wandering path that leans toward the hull's facing, which avoids sharp reversals.
    /// It also stamps timeOfLastPath, since StartRandomPath does not.
    /// </summary>
    private Pathfinding.Path FindRandomPath()
    {

        timeOfLastPath = Time.time;


        // The 1000 factor matches the library's integer cost scale, so this is about 20 units of
        // travel and the spread about 3.
        int searchSpread = 20 * 1000;

        RandomPath pathRandom = RandomPath.Construct( tankTransform.position, searchSpread );
        pathRandom.spread = 3 * 1000;
        // A point 5 units ahead of the hull. With aimStrength 100, endpoints near it are strongly
        // preferred.
        pathRandom.aim = tankTransform.position + tankBehaviour.TankHull.forward * 5;
        pathRandom.aimStrength = aimStrength;
        
        return pathRandom;

    }


    /// <summary>
    /// A successful path replaces the current one and restarts at its first waypoint. A failed one
    /// triggers a fresh CalculatePath at once, which re-decides the strategy.
    /// </summary>
    private void PathCalculationComplete( Path p )
    {
        if ( !p.error )
        {
            path = p;

            currentWaypoint = 0;
            reachedEndOfPath = false;
        }
        else
        {
            CalculatePath();
        }
        
    }


    /// <summary>
    /// Advances through every waypoint already within nextWaypointDistance in one frame, so closely
    /// packed waypoints do not stall the tank.
    /// </summary>
    private void TraversePath()
    {
        if ( path == null )
        {
            return;
        }
        

        float distance = 0;

        while ( true )
        {
            distance = Vector3.Distance( tankTransform.position, path.vectorPath[currentWaypoint] );
            if ( distance < nextWaypointDistance )
            {

                if ( currentWaypoint + 1 < path.vectorPath.Count )
                {
                    currentWaypoint++;
                }
                else
                {
                    if ( !reachedEndOfPath )
                    {
                        reachedEndOfPath = true;

                        // Asks for the next path on arrival instead of waiting for the timer. The
                        // reachedEndOfPath flag stops repeat requests while the tank sits at the
                        // end.
                        CalculatePath();
                    }
                    break;
                }
            }
            else
            {
                break;
            }

        }

        // slow down when approaching the end of the path
        float speed = reachedEndOfPath ? Mathf.Sqrt( distance / nextWaypointDistance ) : 1f;

        // Near the end, speed is the square root of the distance ratio. For example, 0.75 units
        // from the last waypoint gives sqrt(0.25) = 0.5.
        MovementDirection = (path.vectorPath[currentWaypoint] - tankTransform.position).normalized * speed;

    }


    private void OnDamageTaken( Damage damage )
    {
        // Any damage breaks off chasing or collecting and starts a random path at once.
        ChangeMovementStrategy( MovementBehaviour.RANDOM );
    }

    private void OnInstallNewWeapon( WeaponInstallation weaponInstallation )
    {
        // A new weapon means the loadout changed, so collecting stops. DecideMovementStrategy then
        // re-checks whether another powerup is wanted.
        if ( movementStrategy == MovementBehaviour.COLLECTING_POWERUP )
        {
            ChangeMovementStrategy( MovementBehaviour.RANDOM );
        }
    }

}
