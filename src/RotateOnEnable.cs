/*
 * Each enable sets a random local yaw of -180 to 179 whole degrees, keeping X and Z.
 */
using UnityEngine;


public class RotateOnEnable : MonoBehaviour
{
    private void OnEnable()
    {
        Vector3 newRotation = transform.localRotation.eulerAngles;
        newRotation.y = Random.Range(-180, 180);
        transform.localRotation = Quaternion.Euler(newRotation);
    }
}
