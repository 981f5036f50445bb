/*
 * Poses the krokogator's head and upper jaw by writing local Euler angles. HeadLookAt turns the
 * head's yaw toward a direction given in torso space, and Stunned and BobbleHead wobble the head
 * over time. The jaw methods set the upper jaw's pitch from a time value, a curve or a fixed
 * angle. Every pose goes through SetCurrentHeadRotationAngles, which replaces all three angles at
 * once.
 */
using UnityEngine;

public class KrokogatorHead : MonoBehaviour {

    [Header("Jaw")]

    [SerializeField]
    float maxJawAngle = 60;
    float anticipateMaxJawAngle;
    [SerializeField]
    float biteJawAngle = 30;
    [SerializeField]
    float jawRotationSpeed = 5f;

    [SerializeField]
    Transform upperJaw;

    [SerializeField]
    AnimationCurveVariable jawRotationCurve;
    
    float currentJawAngle;
    float jawTimer;

    [Header("Head")]
    [SerializeField]
    float headRotationLimit = 40f;
    [SerializeField]
    float headBobbleLimit = 20f;
    [SerializeField]
    float headRotationSpeed = 10f;
	[SerializeField]
	float headBobbleSpeed = 15f;

	float currentHeadAngle;

    public float HeadAngle { get { return currentHeadAngle; } }


    /// <summary>
    /// The head's parent, used as the reference frame in HeadLookAt.
    /// </summary>
    Transform torso;

    /// <summary>
    /// Random phase in [0, π) added to the jaw wobble, giving each head its own timing.
    /// </summary>
    float biteOffset;

    Vector3 currentHeadRotationAngles;
    Vector3 currentJawRotationAngles;

    void Awake()
    {
        torso = transform.parent;
        anticipateMaxJawAngle = maxJawAngle * 0.75f;
        biteOffset = Random.Range(0, Mathf.PI);

    }

    public void HeadLookAt(Vector3 targetDirection)
    {
        TanknarokProfiler.BeginSample("HeadLookAt() - krokogatorsmple");

        // Get position relative to head
        Vector3 localPosition = torso.InverseTransformDirection(targetDirection);

        // Calculate the angle between world forward and position
        float targetAngle = Mathf.Atan2(localPosition.z, localPosition.x) * Mathf.Rad2Deg;
        // Atan2(z, x) puts straight ahead at 90; negating the angle and clamping it around -90
        // allows headRotationLimit either side. With the default 40, a target ahead at local
        // (0,0,1) gives -90 and a yaw of 0. A target to the right at (1,0,0) gives 0, which is
        // clamped to -50, for a yaw of 40.
        targetAngle *= -1;

        targetAngle = Mathf.Clamp(targetAngle, -headRotationLimit - 90f, headRotationLimit - 90f);
        // Closes fixedDeltaTime × headRotationSpeed of the gap per call, so the easing speed
        // assumes one call per physics step.
        currentHeadAngle = Mathf.Lerp(currentHeadAngle, targetAngle, Time.fixedDeltaTime * headRotationSpeed);
        SetCurrentHeadRotationAngles(transform, ref currentHeadRotationAngles, 0f, currentHeadAngle + 90f, 0f);

        TanknarokProfiler.EndSample();
    }

    public void AnticipateBite(float t)
    {
        TanknarokProfiler.BeginSample("AnticipateBite() - krokogatorsample");

		jawTimer += Time.deltaTime * jawRotationSpeed;
		// Keeps jawTimer within [-π, π) by wrapping it by 2π.
		if (jawTimer >= Mathf.PI)
		{
			jawTimer -= Mathf.PI * 2;
		}

		// Apply some sin movement on the head
		float sinValue = Mathf.Sin((jawTimer + biteOffset) * jawRotationSpeed);
		sinValue = sinValue / 2 + 0.5f;
		float sinAngle = 20f * sinValue;

		// The wobble adds 0 to 20 degrees on top of the opening scaled by t, and Min keeps the
		// result at or below 0. With maxJawAngle 60 the anticipation angle is 45, so at t = 1 the
		// pitch swings between -45 and -25, and at t = 0 it stays at 0.
		SetCurrentHeadRotationAngles(upperJaw, ref currentJawRotationAngles, Mathf.Min(0, -anticipateMaxJawAngle * t + sinAngle), 0, 0f);

		TanknarokProfiler.EndSample();
	}

    public void TryBite(float t)
    {
		float jawRotation = jawRotationCurve.Variable.Evaluate(t);
        SetCurrentHeadRotationAngles(upperJaw, ref currentJawRotationAngles, -maxJawAngle * jawRotation, 0, 0f);
    }

    public void Bite()
    {
        SetCurrentHeadRotationAngles(upperJaw, ref currentJawRotationAngles, -biteJawAngle, 0, 0f);
    }

    public void Closed()
    {
        SetCurrentHeadRotationAngles(upperJaw, ref currentJawRotationAngles, 0f, 0f, 0f);
        upperJaw.localRotation = Quaternion.identity;
    }

    public void SetJawAngle(float angle)
    {
        SetCurrentHeadRotationAngles(upperJaw, ref currentJawRotationAngles, angle, 0f, 0f);
    }

    public float GetJawAngle()
    {
        return currentJawRotationAngles.x;
    }

	public void Stunned()
	{
		// Apply some sin movement on the head
		float x = 22.28169f;
		float y = 19.098593f;
		float posX = Mathf.Cos(Time.time * headRotationSpeed * 0.5f) * x;
		float posY = Mathf.Sin(Time.time * headRotationSpeed) * y;


		SetCurrentHeadRotationAngles(transform, ref currentHeadRotationAngles, posX, posY, 0f);
	}

	public void BobbleHead()
	{
		// The amplitude equals headBobbleSpeed, so the default 15 nods 15 degrees either way.
		float sinValue = Mathf.Cos(Time.time * headBobbleSpeed) * headBobbleSpeed;
        SetCurrentHeadRotationAngles(transform, ref currentHeadRotationAngles, sinValue, 0f, 0f);
    }

    private void SetCurrentHeadRotationAngles(Transform trans, ref Vector3 rotationAngles, float x, float y, float z)
    {
        rotationAngles.x = x;
        rotationAngles.y = y;
        rotationAngles.z = z;

        trans.localEulerAngles = rotationAngles;
    }
}
