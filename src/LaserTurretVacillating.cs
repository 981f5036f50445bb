/*
 * Sweeps a permanently active laser turret back and forth about y across rotationFieldAngle,
 * centred on its starting yaw, and pauses delay seconds at each end. Only the server turns it, in
 * FixedUpdate. currentAngle is a running tally of the turn rather than a reading of the transform,
 * and ControlAudio feeds the sweep position to the beam's audio emitter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LaserTurretVacillating : Saveable_Entity
{
    [Header("Rotation Speed")]
    public double rotationSpeed = 25.0;

    [Header("Angle Limits")]
    [SerializeField]
    float rotationFieldAngle;
    float angleLeft, angleRight;

    float currentAngle;

    [Header("Turning Delay")]
    [SerializeField]
    float delay;

    [SerializeField]
    Direction turnDirection = Direction.RIGHT;

    bool isRotating = true;

    [Header("Laser")]
    [SerializeField]
    LaserBeam laserBeamPrefab;
    [SerializeField]
    Transform spawnPoint;
    [SerializeField]
    float laserBeamRange = 10f;
    
    string proximityControlParam = "ProximityControl";

    // Proceed when either network timer is running or not 
    bool ready = false;
    IEnumerator Delay()
    {
        Init();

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
            Init();
            ready = true;
            return;
        }

        StartCoroutine(Delay());
    }

    FMODUnity.StudioEventEmitter laserBeamAudioSource;

    void Init()
    {
        currentAngle = transform.localRotation.eulerAngles.y;
        // With a starting yaw of 90 and a field of 60, the limits are 60 and 120. The tally can go
        // below 0 or above 360 because it is never wrapped.
        angleLeft = currentAngle - rotationFieldAngle / 2f;
        angleRight = currentAngle + rotationFieldAngle / 2f;

        LaserBeam tmpLaserBeam = Instantiate(laserBeamPrefab, spawnPoint.position, spawnPoint.rotation, spawnPoint);
        tmpLaserBeam.Range = laserBeamRange;
        // The beam stays on for the turret's whole life; only its direction changes.
        tmpLaserBeam.Active = true;

        laserBeamAudioSource = tmpLaserBeam.GetComponent<FMODUnity.StudioEventEmitter>();
    }

    void FixedUpdate()
    {
        if (ready == false || BoltNetwork.IsServer == false)
        {
            return;
        }

        // if current angle < angle left change rotation to right
        if (currentAngle < angleLeft)
        {
            // Snapping the tally exactly onto the limit means the next check is not strictly past
            // it, so each reversal and its pause start only once.
            currentAngle = angleLeft;
            ChangeRotateDirection(Direction.RIGHT);
        } // if current angle > angle right change rotation to left 
        else if (currentAngle > angleRight)
        {
            currentAngle = angleRight;
            ChangeRotateDirection(Direction.LEFT);
        }

        ControlRotation();
    }

    void ChangeRotateDirection(Direction dir)
    {
        // change 'turnDirection'
        turnDirection = dir;

        // stop laser for delay seconds
        StartCoroutine(HoldRotation());
    }

    IEnumerator HoldRotation()
    {
        // ControlRotation returns early while this is false, so the turret and its audio parameter
        // stay frozen during the pause.
        isRotating = false;

        yield return new WaitForSeconds(delay);

        isRotating = true;
    }

    void ControlRotation()
    {
        if (isRotating == false)
        {
            return;
        }

        // Degrees for this physics step: 25 degrees per second at a 0.02 fixed step gives 0.5.
        float fixedRotationSpeed = Time.fixedDeltaTime * (float)rotationSpeed;

        switch (turnDirection)
        {
            case Direction.LEFT:
                transform.Rotate(0, -fixedRotationSpeed, 0);
                currentAngle -= fixedRotationSpeed;
                break;
            case Direction.RIGHT:
                transform.Rotate(0, fixedRotationSpeed, 0);
                currentAngle += fixedRotationSpeed;
                break;
            default:
                break;
        }

        ControlAudio();
    }

    private void ControlAudio()
    {
        float angleField = angleRight - angleLeft;
        // The value is 0 at the left limit and 1 at the right; with limits 60 and 120, an angle of
        // 75 gives 0.25. rotationFieldAngle must be non-zero.
        float paramValue = Mathf.Clamp01((currentAngle - angleLeft) / angleField);

        laserBeamAudioSource.SetParameter(proximityControlParam, paramValue);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;

        Transform parentTransform = transform.parent;

        // Editor gizmo drawn from the parent's position: two 10-unit lines at ±half the field
        // about the parent's forward, marking the sweep limits. It needs a parent transform.
        Gizmos.DrawLine(parentTransform.position, 
            Quaternion.AngleAxis(-rotationFieldAngle / 2, parentTransform.up) * (parentTransform.forward * 10) + parentTransform.position);
        Gizmos.DrawLine(parentTransform.position,
                            Quaternion.AngleAxis(rotationFieldAngle / 2, parentTransform.up) * (parentTransform.forward * 10) + parentTransform.position);
                            
    }
}
