/*
 * Leans the torso about its local z axis according to how far a direction points to the torso's
 * right.
 */
using UnityEngine;

public class KrokogatorTorso : MonoBehaviour {

    [SerializeField]
    float totalRotationAngle = 40f;

    float currentRotation;

    Vector3 currentEulerAngles;

    public void Rotate(Vector3 targetDirection)
    {
        TanknarokProfiler.BeginSample("RotateTorso() - krokogatorsample");

        Vector3 vectorToTargetLocal = transform.InverseTransformDirection(targetDirection);

        float dot = Vector3.Dot(targetDirection, transform.right);

        float middleRotation = totalRotationAngle / 2;

        // For a direction behind the torso, the dot product is replaced by its sign, so the lean
        // goes to its full extent on that side.
        if (Vector3.Angle(transform.forward, targetDirection) > 90f)
        {
            dot = Mathf.Sign(dot);
        }

        // With the default 40 and dot 1 this gives 20, and with dot -1 it gives -20.
        float rotation = middleRotation * dot;

        currentEulerAngles.z = -rotation;
		transform.localEulerAngles = currentEulerAngles;

        TanknarokProfiler.EndSample();
    }

    private void FixedUpdate()
    {
    }
}
