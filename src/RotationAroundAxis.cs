/*
 * Spins the object every frame at a set RPM about any chosen mix of the X, Y and Z axes. It turns
 * either about its own local axes or about world axes through its own position, and inverse
 * reverses the direction.
 */
using UnityEngine;


/// <summary>
/// This script can rotate objects around a axis several axiss.
/// It can also rotate the objects locally or in world space.
/// </summary>
public class RotationAroundAxis : MonoBehaviour
{
    /// <summary>
    /// Y is on by default, so an unconfigured component spins about the vertical axis.
    /// </summary>
    [SerializeField] private bool y = true;

    [Header("RPM")]
    [SerializeField] private float rpm = 60;

    [Header("Space")]
    [SerializeField] private bool local;

    [Header("Axis to Rotate Around")]
    [SerializeField] private bool x;
    [SerializeField] private bool z;

    [Header("Inverse")]
    public bool inverse = false;

    /// <summary>
    /// Gets or sets the RPM.
    /// </summary>
    /// <value>The RPM.</value>
    public float RPM { get { return rpm; } set { rpm = value; } }

    private void Update()
    {
        // Gives degrees per second: a revolution is 360 degrees and a minute 60 seconds, so 60 rpm
        // gives 360 degrees per second, one turn each second. It is recomputed every frame, so RPM
        // changes apply at once.
        float angle = 6f * rpm;

        if( local )
        {
            RotateLocal( angle );
        }
        else
        {
            RotateWorld( angle );
        }
    }

    /// <summary>
    /// Rotates the local.
    /// </summary>
    /// <param name="angle">Angle.</param>
    private void RotateLocal( float angle )
    {
        // Each enabled axis is applied in turn, X then Y then Z, each scaled by deltaTime so speed
        // does not depend on frame rate.
        if( x )
        {
            // Negating the angle reverses the spin; a negative rpm does the same, so both together
            // cancel out.
            if( inverse )
            {
                transform.Rotate( Vector3.right, -angle * Time.deltaTime, Space.Self );
            }
            else
            {
                transform.Rotate( Vector3.right, angle * Time.deltaTime, Space.Self );
            }
        }
        if( y )
        {
            if ( inverse )
            {
                transform.Rotate( Vector3.up, -angle * Time.deltaTime, Space.Self );
            }
            else
            {
                transform.Rotate( Vector3.up, angle * Time.deltaTime, Space.Self );
            }
        }
        if( z )
        {
            if( inverse )
            {
                transform.Rotate( Vector3.forward, -angle * Time.deltaTime, Space.Self );
            }
            else
            {
                transform.Rotate( Vector3.forward, angle * Time.deltaTime, Space.Self );
            }
        }
    }

    /// <summary>
    /// Rotates the world.
    /// </summary>
    /// <param name="angle">Angle.</param>
    private void RotateWorld( float angle )
    {
        if( x )
        {
            if( inverse )
            {
                // Pivoting on its own position turns the object about a world axis without moving
                // it.
                transform.RotateAround( transform.position, Vector3.right, -angle * Time.deltaTime );
            }
            else
            {
                transform.RotateAround( transform.position, Vector3.right, angle * Time.deltaTime );
            }
        }
        if( y )
        {
            if ( inverse )
            {
                transform.RotateAround( transform.position, Vector3.up, -angle * Time.deltaTime );
            }
            else
            {
                transform.RotateAround( transform.position, Vector3.up, angle * Time.deltaTime );
            }
        }
        if( z )
        {
            if ( inverse )
            {
                transform.RotateAround( transform.position, Vector3.forward, -angle * Time.deltaTime );
            }
            else
            {
                transform.RotateAround( transform.position, Vector3.forward, angle * Time.deltaTime );
            }
        }
    }
}
