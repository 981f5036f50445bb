/*
 * Moves a child obstacle back and forth along its local x axis, either sinusoidally or by walking
 * a 0-to-1 progress value between two end points. Activation and deactivation also switch the
 * sawblade's spin and particles. In a Bolt session, Start delays setup and unpausing by two
 * seconds, and clients shorten the wait by half the server ping. Offline, the independent flag
 * decides whether the obstacle starts moving. The linear progress is exposed through
 * LinearMovementTarget, and Network_MovingSawblade overwrites it via ForceLinearMovementTarget.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class PingPongObstacle : Saveable_Entity
{
    [Header("PingPong Obstacle"), SerializeField] MovementType movementType;
    [SerializeField] Transform obstacle;

    [Header("Linear Movement Settings"), SerializeField] MoveDirection moveDirection;
    float linearMovementTarget;
    [SerializeField, Range(-1f, 1f)] float positionOffset;

    public float LinearMovementTarget
    {
        get { return linearMovementTarget; }
    }

    Vector3 obstacleOriginPosition;
    Vector3 targetPoint;

    [Header("Is Independent?")] 
    public bool independent = true;

    [Header("Movement Settings"), SerializeField] float moveSpeed = 10f;
    [SerializeField] float moveDistance = 2f, edgeOffset = 1f;

    [Header("Visual Track"), SerializeField] Transform visualTracks;

    /// <summary>
    /// Starts paused, and Delay, InitObstacle or Activate clear it.
    /// </summary>
    bool pause = true;

    RotationAroundAxis rotationScript;


    [SerializeField]
    StudioEventEmitter audioSource;

    IEnumerator Delay()
    {
        InitObstacle();
        float ping = 0f;

        if (BoltNetwork.IsClient)
        {
            // Half the round-trip ping approximates one-way latency, so clients begin moving
            // earlier by that amount.
            ping = BoltNetwork.Server.PingNetwork / 2f;
        }

        // Mathf.Abs keeps the wait non-negative when the ping exceeds 2 s, e.g. a half-ping of 2.5
        // waits 0.5.
        if (BoltNetwork.IsClient)
            yield return new WaitForSeconds(Mathf.Abs(2f - ping));
        else
            yield return new WaitForSeconds(2f);

        pause = false;
    }

    public override void Activate()
    {
        pause = false;
        ActivateSawblade();
    }

    private void ActivateSawblade()
    {
        RotateForever sawBlade = GetComponentInChildren<RotateForever>();
        if (sawBlade != null)
            sawBlade.enabled = true;
        if (rotationScript != null)
            rotationScript.enabled = true;

        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps != null)
            ps.Play();
    }

    public override void Deactivate()
    {
        pause = true;
        DeactivateSawblade();
    }

    private void DeactivateSawblade()
    {
        if (rotationScript != null)
            rotationScript.enabled = false;

        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps != null)
            ps.Stop();
    }

    void Start()
    {
        rotationScript = obstacle.GetComponent<RotationAroundAxis>();

        if (BoltNetwork.IsRunning)
        {
            StartCoroutine(Delay());
        }
        else
        {
            InitObstacle();
        }
    }

    void InitObstacle()
    {
        // Maps positionOffset from the range -1 to 1 onto 0 to 1, so -1 gives 0, 0 gives 0.5 and 1
        // gives 1.
        linearMovementTarget = positionOffset / 2f + 0.5f;

        obstacleOriginPosition = obstacle.localPosition;

        // With origin (0,0,0) and moveDistance 2, targetPoint is (1,0,0) and the obstacle travels
        // between x = -1 and x = 1.
        targetPoint = obstacleOriginPosition + (Vector3.right * (moveDistance / 2f));

        // Places the obstacle at the targetPoint end, whatever the progress value just computed.
        obstacle.localPosition = Vector3.Lerp(-targetPoint, targetPoint, 1f);

        // When networked, pausing is left to Delay or Activate.
        if (independent && !BoltNetwork.IsRunning)
        {
            pause = false;
        }
        else if(!BoltNetwork.IsRunning)
        {
            pause = true;
        }

        if (pause && !BoltNetwork.IsRunning)
        {
            DeactivateSawblade();
        }
    }

    void Update()
    {
        if (!pause)
        {
            // Recomputed every frame, so a change to moveDistance takes effect while the obstacle
            // moves.
            targetPoint = obstacleOriginPosition + (Vector3.right * (moveDistance / 2f));

            switch (movementType)
            {
                case MovementType.SMOOTH:
                    SmoothMovement();
                    break;

                case MovementType.LINEAR:
                    LinearMovement();
                    break;

                default:
                    break;
            }
        }
    }

    void LinearMovement()
    {
        switch (moveDirection)
        {
            case MoveDirection.LEFT:
                // moveSpeed is progress per second, so 10 crosses the full 0-to-1 span in 0.1 s.
                linearMovementTarget -= Time.deltaTime * moveSpeed;

                if (linearMovementTarget < 0f)
                {
                    moveDirection = MoveDirection.RIGHT;
                    // Reverses the blade's rotation whenever travel turns around, which requires a
                    // RotationAroundAxis on the obstacle.
                    rotationScript.inverse = true;
                }


                break;

            case MoveDirection.RIGHT:
                linearMovementTarget += Time.deltaTime * moveSpeed;

                if (linearMovementTarget > 1f)
                {
                    moveDirection = MoveDirection.LEFT;
                    rotationScript.inverse = false;
                }

                break;


        }
        // Vector3.Lerp clamps t, so progress slightly past 0 or 1 still places the obstacle at an
        // end point.
        obstacle.localPosition = Vector3.Lerp(-targetPoint, targetPoint, linearMovementTarget);

        if (audioSource != null)
        {
            // The FMOD parameter receives the raw progress value.
            audioSource.SetParameter("ProximityControl", linearMovementTarget);
        }

    }

    void SmoothMovement()
    {
        // Scales targetPoint by a sine, so the obstacle swings between -targetPoint and
        // targetPoint, with positionOffset acting as the phase.
        obstacle.localPosition = (targetPoint) * Mathf.Sin((Time.time * moveSpeed) + positionOffset);

    }

    public void ForceLinearMovementTarget(float target)
    {
        linearMovementTarget = target;
    }

    // Will draw a Gizmo on the line of movement in the Editor
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(obstacle.position + targetPoint, obstacle.position - targetPoint);

        if (visualTracks != null)
        {
            Vector3 localScale = visualTracks.localScale;
            // Drawing gizmos also resizes the track's z scale to moveDistance + edgeOffset in the
            // editor.
            visualTracks.localScale = new Vector3(localScale.x, localScale.y, moveDistance + edgeOffset);
        }
    }

    enum MoveDirection { LEFT, RIGHT }
    enum MovementType { SMOOTH, LINEAR }
}
