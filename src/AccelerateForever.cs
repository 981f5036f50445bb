using UnityEngine;

// Move the object with a set velocity that varies over time.

[RequireComponent(typeof(Rigidbody))]
public class AccelerateForever : MonoBehaviour
{
    public Vector3 directionNormal;
    public float startSpeed = 10f;
    public float acceleration = 1.1f;

    Vector3 currentSpeed;
    Rigidbody rb;


    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Removes the angular speed cap, so spin from collisions is not clamped.
        rb.maxAngularVelocity = Mathf.Infinity;
        currentSpeed = startSpeed * directionNormal;
    }

    void FixedUpdate()
    {
        // The impulse is added every physics step and grows each step; at 1.1 it is about 2.6
        // times larger after 10 steps.
        rb.AddForce(currentSpeed, ForceMode.Impulse);
        currentSpeed *= acceleration;
    }

    protected void OnDisable()
    {
        rb.velocity = Vector3.zero;
    }
}
