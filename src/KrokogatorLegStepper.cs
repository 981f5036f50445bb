/*
 * Swings one leg about its local y axis in a sine rhythm, advancing one step per call to Move; the
 * serialized offset shifts each leg's phase.
 */
using UnityEngine;

public class KrokogatorLegStepper : MonoBehaviour {

    [SerializeField]
    float offset;
    float currentAngle;
    float currentTime;

    [SerializeField]
    float rotationSpeed = 5f;
    [SerializeField]
    float totalRotationAngle = 44f;

    // Sync bobbing of the legs
    void Start()
    {
        currentTime = -1f;
    }

    public void Move()
    {
        TanknarokProfiler.BeginSample("MoveLeg() - krokogatorsample");

        currentTime += Time.deltaTime * rotationSpeed;
        if (currentTime >= Mathf.PI)
        {
            currentTime -= Mathf.PI * 2;
        }

        float sinValue = Mathf.Sin((currentTime + offset) * rotationSpeed);
        sinValue = sinValue / 2 + 0.5f;
        // Maps the sine into ±half the total angle: with 44, a sine of 1 gives 44 − 22 = 22
        // degrees and a sine of -1 gives -22.
        float sinAngle = totalRotationAngle * sinValue;
        float middleAngle = totalRotationAngle / 2;

        sinAngle -= middleAngle;

        transform.localRotation = Quaternion.Euler(0f, sinAngle, 0f);

        TanknarokProfiler.EndSample();
    }
}
