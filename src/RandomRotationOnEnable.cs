using UnityEngine;

// rotates the object randomly whenever the object is enabled.
// Used for skulls.

public class RandomRotationOnEnable : MonoBehaviour
{
    void OnEnable()
    {
        Rotate();
    }

    void Rotate()
    {
        // Adds to the current rotation rather than replacing it, in whole degrees from 0 to 359.
        transform.Rotate(new Vector3(0, Random.Range(0, 360), 0));
    }
}
