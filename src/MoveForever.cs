using UnityEngine;

// Moves the object with a constant speed.

public class MoveForever : MonoBehaviour
{
    public float speed;
    public Vector3 directionNormal;

    // Update is called once per frame
    void Update()
    {
        // Scaled by frame time, so speed is in units per second when directionNormal has length 1.
        transform.position += speed * directionNormal * Time.deltaTime;
    }
}
