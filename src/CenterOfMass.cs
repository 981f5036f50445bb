/*
 * Sets the attached Rigidbody's center of mass to com at Start, one unit below the object's origin
 * by default.
 */
using UnityEngine;

public class CenterOfMass : MonoBehaviour
{

    public Rigidbody rb;
    public Vector3 com = new Vector3(0, -1, 0);

    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.centerOfMass = com;
    }

}
