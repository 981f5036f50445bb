/*
 * Turret that notices tanks entering its trigger sphere, swings its arms into an anticipation
 * pose, and then fires its laser while turning to face the best target. The target list grows in
 * OnTriggerEnter and shrinks only in CalculateRotation, which drops inactive tanks and tanks
 * beyond the trigger radius plus 2. When the list empties, the laser stops and the anticipation
 * runs backwards. Turning toward targets and idle spinning happen only where BoltNetwork.IsServer
 * is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LaserTurret : Saveable_Entity
{
    [Header("Turret settings")]
    public double seekingRotationSpeed = 50.0;
    float targetRotationSpeed;

    [SerializeField]
    float idleRotationSpeed = 10;
    float currentRotationSpeed;

    Quaternion idleRotation;

    List<Transform> targets = new List<Transform>();

    Vector3 lastLookDirection;
    float rotationDirection = 1;

    [SerializeField]
    LaserBeam laserBeamPrefab;
    LaserBeam laser;
    [SerializeField]
    Transform spawnPoint;
    
    [SerializeField]
    Transform[] turretArms;

    [SerializeField]
    float anticipationTime = 1;
    [SerializeField]
    AnimationCurveVariable anticipationAnim;
    float anticipationTimer;
    /// <summary>
    /// +1 while targets are present and -1 otherwise; Anticipate moves anticipationTimer in this
    /// direction.
    /// </summary>
    int timerDirection = -1;
    float targetArmAngle = -30.0f;

    float detectionRadius;

    [SerializeField]
    [FMODUnity.EventRef]
    string anticipateSnd;

    // Proceed when either network timer is running or not 
    bool ready = false;
    IEnumerator Delay()
    {
        Initialize();

        float deltaOffset = 0f;

        // Compensate for delay
        if (BoltNetwork.IsClient)
        {
            deltaOffset = BoltNetwork.Server.PingNetwork / 2f;
        }

        if (BoltNetwork.IsClient)
        {
            yield return new WaitForSeconds(Mathf.Abs(2f - deltaOffset));
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        ready = true;
    }

    void Start()
    {
        if (BoltNetwork.IsRunning == false)
        {
            Initialize();
            return;
        }

        StartCoroutine(Delay());
    }

    void Initialize()
    {
        laser = Instantiate(laserBeamPrefab, spawnPoint.position, spawnPoint.rotation, spawnPoint);
        laser.Active = false;

        // Rotation
        idleRotation = Quaternion.Euler(45, transform.eulerAngles.y, 0);
        targetRotationSpeed = idleRotationSpeed;

        // Anticipation
        detectionRadius = GetComponent<SphereCollider>().radius;

        ready = true;
    }

    void Update()
    {
        if (ready == false)
        {
            return;
        }

        UpdateRotationSpeed();

        Anticipate();

        // Turn on laser
        if (anticipationTimer >= anticipationTime && laser.Active == false)
        {
            // The trigger here causes the player to be damaged
            laser.Active = true;
        }

        if (targets.Count > 0)
        {
            targetRotationSpeed = (float)seekingRotationSpeed;

            CalculateRotation();

        }
        else
        {
            if (BoltNetwork.IsServer)
            {
                targetRotationSpeed = idleRotationSpeed;
                // Idle: tilt back toward the 45-degree pose and spin about y in the direction last
                // set by CalculateRotation.
                idleRotation = Quaternion.Euler(45, transform.eulerAngles.y, 0);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, idleRotation,
                    Time.deltaTime * currentRotationSpeed);

                transform.Rotate(0, Time.deltaTime * idleRotationSpeed * rotationDirection, 0);
            }
        }
    }

    void Anticipate()
    {
        // The timer moves toward full or empty at one unit per second and is clamped, so the curve
        // is read at t in [0, 1]. Each frame the arms ease 10 × deltaTime of the way to the
        // curve's angle.
        anticipationTimer = Mathf.Clamp(anticipationTimer + Time.deltaTime * timerDirection,
            0, anticipationTime);
        float t = anticipationTimer / anticipationTime;
        targetArmAngle = anticipationAnim.Variable.Evaluate(t);

        foreach (var arm in turretArms)
        {
           
            Quaternion rotation = arm.localRotation;
            rotation = Quaternion.Lerp(rotation,Quaternion.Euler(targetArmAngle, 0, 0),
                Time.deltaTime * 10f);
            arm.localRotation = rotation;
        }
    }

    void UpdateRotationSpeed()
    {
        // Smooths switches between idle and seeking speed instead of jumping between them.
        currentRotationSpeed = Mathf.Lerp(currentRotationSpeed, targetRotationSpeed, 
            Time.deltaTime * 10);

    }

    void CalculateRotation()
    {
        float smallestAngle = float.NegativeInfinity;
        Vector3 lookDirection = transform.forward;


        // Loop through all detected targets. Erase the ones that are no longer
        // in the radius. 
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            Vector3 direction = targets[i].position - transform.position;
            
            if (targets[i].gameObject.activeSelf == false ||
             direction.magnitude > detectionRadius + 2f)
            {
                targets.RemoveAt(i);

                if (targets.Count == 0)
                {
                    laser.Active = false;
                    timerDirection = -1;
                    return;
                }

                continue;
            }

            // smallestAngle actually holds the largest dot product found so far. The direction is
            // not normalized, so distance counts: a tank 8 units straight ahead scores 8 and beats
            // one 5 units away at 45 degrees, which scores about 3.5.
            float dot = Vector3.Dot(transform.forward, direction);

            if (dot >= smallestAngle)
            {
                smallestAngle = dot;
                lookDirection = direction;
            }
        }

        Vector3 cross = Vector3.Cross(lookDirection, Vector3.up);
        // The sign compares the new look direction with the previous one, showing which way the
        // aim swung; idle spinning uses this sign as its direction.
        rotationDirection = Mathf.Sign(Vector3.Dot(cross, lastLookDirection));

        if (BoltNetwork.IsServer)
        {
            Quaternion targetRotation = Quaternion.LookRotation(lookDirection);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation,
                currentRotationSpeed * Time.deltaTime);
        }

        lastLookDirection = lookDirection;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.GetComponent<TankBehaviour>() != null)
        {
            timerDirection = 1;

            // A tank that enters twice is listed twice, and each copy is pruned the same way.
            targets.Add(other.transform);
            // Only play audio on first target added by this turret
            if (targets.Count == 1)
            {
                FMODUnity.RuntimeManager.PlayOneShot(anticipateSnd);
            }
        }
    }
}
