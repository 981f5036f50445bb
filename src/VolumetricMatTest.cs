/*
 * Places the object at (distance, height, distance) and orbits it around the world Y axis at
 * rotationSpeed degrees per second.
 */
using UnityEngine;

public class VolumetricMatTest : MonoBehaviour
{
    public float height, distance, rotationSpeed;

    private void Start()
    {
        transform.position = new Vector3(distance, height, distance);
    }

    void Update()
    {
        transform.RotateAround(Vector3.zero, Vector3.up, rotationSpeed * Time.deltaTime);
    }
}
