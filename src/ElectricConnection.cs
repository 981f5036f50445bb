/*
 * Times and draws an electric beam between two points, with a warning phase before it deals
 * damage. Initialize enters ANTICIPATE, plays sparks along the span, and schedules ConnectBeam and
 * DisconnectBeam with Invoke. While CONNECTED, Update raycasts for actors to damage and redraws
 * three flickering line renderers every frame. DisconnectBeam clears the lines, stops sound and
 * sparks, and destroys the object a second later. Before Initialize the state is IDLE, the enum
 * default, so Update does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElectricConnection : MonoBehaviour
{
    [Header("References")]
    // Lines used for the visualizing the connection between the turrets
    [SerializeField]
    private LineRenderer line1;
    [SerializeField]
    private LineRenderer line2;
    [SerializeField]
    private LineRenderer line3;
    [SerializeField]
    private ParticleSystem anticipationSparks;

    // The line renderer arcs are constructed as a fixed amount of line segments of the same length 
    [Header("Beam visual Settings")]
    [SerializeField]
    [Range(0.1f, 1f)]
    private float segmentLength = 1f;
    // The arcs that wave around use the current timestep to make a graphical cycle 
    [SerializeField]
    [Range(0.1f, 1f)]
    private float seedChangeInterval = 0.17f;
    [SerializeField]
    [Range(0f, 0.2f)]
    private float baseAmplitude = 0.1f;
    [SerializeField]
    [Range(0.1f, 2f)]
    private float amplitudeMultiplier = 1.4f;
    [SerializeField]
    [Range(0.1f, 2f)]
    private float wavelengthMultiplier = 0.5f;
    [SerializeField]
    [Range(0f, 1f)]
    private float distortion = 0.3f;
    // States of the beam connection
    private enum ConnectionState
    {
        IDLE,       // State before connection
        ANTICIPATE, // State to notify player of ongoing beam before connection
        CONNECTED,  // State of connection
        DISCONNECT  // State after connection
    }

    private ConnectionState connectionState;

    [SerializeField]
    private LayerMask collisionMask;

    [Header("Damage")]
    [SerializeField]
    private int damage = 1;


    [Header("Audio")]
    [FMODUnity.EventRefAttribute]
    [SerializeField]
    private string connectionSound;

    private FMODUnity.StudioEventEmitter audioSource;

    // The points that owns the collision
    private Vector3 startPoint;
    private Vector3 endPoint;

    private Vector3 direction;

    private float distance;

    /// <summary>
    /// Point buffer reused by every DrawBeam call; it is created in Initialize.
    /// </summary>
    private List<Vector3> tmpPoints;
    /// <summary>
    /// Frame time summed since the component started; it drives the amplitude sawtooth in DrawBeam.
    /// </summary>
    private float timePassed;

    /// <summary>
    /// Both timers start at this call: with anticipationTime 2 and connectionTime 3, the beam
    /// damages from 2 s to 5 s afterwards.
    /// </summary>
    public void Initialize(float anticipationTime, float connectionTime, Vector3 startPoint, Vector3 endPoint)
    {
        // Setup initial state
        line1.gameObject.SetActive(true);
        line2.gameObject.SetActive(true);
        line3.gameObject.SetActive(true);
        line1.positionCount = 0;
        line2.positionCount = 0;
        line3.positionCount = 0;

        audioSource = GetComponent<FMODUnity.StudioEventEmitter>();
        audioSource.Event = connectionSound;

        connectionState = ConnectionState.ANTICIPATE;

        // Begin connection process
        Invoke("ConnectBeam", anticipationTime);
        Invoke("DisconnectBeam", anticipationTime + connectionTime);

        direction = endPoint - startPoint;

        distance = direction.magnitude;

        // Setup visual indicators for anticipating players
        var shape = anticipationSparks.shape;
        // Turns the sparks' emission shape to face horizontally across the beam, widens it by the
        // beam length on top of its current scale, and centres it on the midpoint.
        shape.rotation = Quaternion.LookRotation(Vector3.Cross(direction, Vector3.up)).eulerAngles;
        shape.scale = shape.scale + new Vector3(direction.magnitude, 0, 0);
        anticipationSparks.transform.position = startPoint + direction / 2f;
        anticipationSparks.Play();

        tmpPoints = new List<Vector3>();

        // Setup all the initial values needed for drawing the beam
        this.startPoint = startPoint;
        this.endPoint = endPoint;
    }


    private void Update()
    {
        timePassed += Time.deltaTime;
        if (connectionState == ConnectionState.IDLE || connectionState == ConnectionState.DISCONNECT)
            return;

        if (connectionState == ConnectionState.CONNECTED)
        {
            // Raycast in a straight line
            RaycastDamage();

            // Only need to update visuals when connected. Follow the two points
            DrawBeam(line1, startPoint, endPoint, 0.8f, seedChangeInterval, 1.0f);
            DrawBeam(line2, startPoint, endPoint, 1.5f, seedChangeInterval * 1.9f, 0.9f);
            DrawBeam(line3, startPoint, endPoint, 1.2f, seedChangeInterval * 0.75f, 1.1f);
        }
    }

    private void ConnectBeam()
    {
        // Stopping before playing restarts the connection sound from its start.
        audioSource.Stop();
        audioSource.Play();
        connectionState = ConnectionState.CONNECTED;
    }

    private void DisconnectBeam()
    {
        audioSource.Stop();
        connectionState = ConnectionState.DISCONNECT;
        // Empty point sets for all lines
        line1.positionCount = 0;
        line2.positionCount = 0;
        line3.positionCount = 0;
        anticipationSparks.Stop();

        // Destroy object
        Destroy(this.gameObject, 1f);
    }

    /// <summary>
    /// Builds one jagged polyline from fromPosition to toPosition. Random is seeded from fixedTime
    /// divided by the interval plus this line's hash, so each line holds one shape for an interval
    /// and the three lines differ. For example, interval 0.17 gives seed 5 while fixedTime is from
    /// 0.85 up to 1.02. The wavelengthMultiplier parameter hides the field of the same name.
    /// </summary>
    private void DrawBeam(LineRenderer lr, Vector3 fromPosition, Vector3 toPosition, float intensityMultiplier, float seedChangeInterval, float wavelengthMultiplier)
    {
        int seedNumber = Mathf.FloorToInt(Time.fixedTime / seedChangeInterval);
        Random.InitState(seedNumber + lr.GetHashCode());

        tmpPoints.Clear();
        tmpPoints.Add(fromPosition);

        Vector3 normal = Vector3.Cross(direction, Vector3.up).normalized;

        distance = direction.magnitude;

        // offset is raised before use, so with distance 3 and segmentLength 1 the interior points
        // fall at 2 and 3. The point at 3 is clamped by MoveTowards onto the end point before its
        // offsets and jitter are applied.
        float offset = segmentLength;
        float offsetFreq = distance * wavelengthMultiplier;
        float offsetPhase = Random.value;

        while (offset < distance)
        {
            offset += segmentLength;

            //lerp forward a bit
            Vector3 p = Vector3.MoveTowards(fromPosition, toPosition, offset);

            //sine wave offset from beam
            float ampNoise = (timePassed % seedChangeInterval + baseAmplitude) * ((timePassed % (seedChangeInterval * 2)) >= seedChangeInterval ? 1 : -1);
            // ampNoise is a sawtooth: the time within the interval plus baseAmplitude, negated in
            // the first half of each two-interval window. With interval 0.17 and timePassed 0.25
            // it is 0.08 + 0.1 = 0.18, positive, giving amp 0.252 at multiplier 1.4.
            float amp = ampNoise * amplitudeMultiplier;
            // The sine's argument is the fraction along the beam plus a random phase, scaled by
            // distance times the multiplier squared. The result pushes the point sideways along
            // the beam's horizontal normal.
            float offsetMagnitude = Mathf.Sin((Normalize(offset, 0, distance) + offsetPhase) * (offsetFreq * wavelengthMultiplier)) * amp;
            p += offsetMagnitude * normal;

            //distortions
            p = RandomizePoint(p, distortion * intensityMultiplier);

            tmpPoints.Add(p);
        }

        tmpPoints.Add(toPosition);

        lr.positionCount = tmpPoints.Count;
        lr.SetPositions(tmpPoints.ToArray());
    }

    private Vector3 RandomizePoint(Vector3 point, float intensity)
    {
        // Shifts each axis on its own by up to intensity in either direction.
        float x = point.x + Random.Range(intensity * -1f, intensity);
        float y = point.y + Random.Range(intensity * -1f, intensity);
        float z = point.z + Random.Range(intensity * -1f, intensity);

        return new Vector3(x, y, z);
    }

    private float Normalize(float value, float min, float max)
    {
        return (value - min) / (max - min);
    }


    // Simple and fast algorithm to damage anything walking through the beam
    private void RaycastDamage()
    {
        // Casting from both ends finds the nearest collider on each side, so two actors in the
        // beam can both be hit, or one actor twice. Damage repeats every connected frame.
        var dir1 = new Ray(startPoint, endPoint - startPoint);
        var dir2 = new Ray(endPoint, startPoint - endPoint);

        RaycastHit hit;
        if(Physics.Raycast(dir1, out hit, (endPoint - startPoint).magnitude ,collisionMask))
        {
            // A collider without an Actor makes GetComponent return null; the exception is
            // swallowed, so the second raycast still runs.
            try
            {
                // The direction passed runs from the hit point to the struck collider's transform
                // position.
                hit.collider.GetComponent<Actor>().Damage(new Damage(damage, Players.NONE, Hazard.weaponID, Damage.DamageType.HITPOINT, (hit.collider.transform.position - hit.point)));
            }
            catch (System.NullReferenceException)
            {
            }
        }
        if(Physics.Raycast(dir2, out hit, (endPoint - startPoint).magnitude, collisionMask))
        {
            try
            {
                hit.collider.GetComponent<Actor>().Damage(new Damage(damage, Players.NONE, Hazard.weaponID, Damage.DamageType.HITPOINT, (hit.collider.transform.position - hit.point)));
            }
            catch (System.NullReferenceException)
            {
            }
        }
    }
}
