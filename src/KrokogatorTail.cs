/*
 * Bends the two tail segments against the head's turn each frame. It reads the yaw that
 * KrokogatorHead exposes and keeps each segment's starting x and z rotation.
 */
using UnityEngine;

public class KrokogatorTail : MonoBehaviour {

	[Header("Dependencies")]
	[SerializeField]
	KrokogatorHead krokoHead;

	[Header("Tail parts")]
	[SerializeField]
	Transform tail1;
	[SerializeField]
	Transform tail2;

	Vector3 tail1RotationEuler;
	Vector3 tail2RotationEuler;

	Quaternion tail1RotationQuaternion;
	Quaternion tail2RotationQuaternion;
	
	// Use this for initialization
	void Start ()
	{
		tail1RotationQuaternion = tail1.localRotation;
		tail2RotationQuaternion = tail2.localRotation;

		tail1RotationEuler = tail1RotationQuaternion.eulerAngles;
		tail2RotationEuler = tail2RotationQuaternion.eulerAngles;
	}
	
	void Update ()
	{
		float headAngle = krokoHead.HeadAngle + 90f;

		SetTailRotation(tail1, ref tail1RotationEuler, ref tail1RotationQuaternion, headAngle, 0.25f);
		SetTailRotation(tail2, ref tail2RotationEuler, ref tail2RotationQuaternion, headAngle, 0.5f);
	}

	void SetTailRotation(Transform tail, ref Vector3 rotationEuler, ref Quaternion rotationQuaternion, 
						float headAngle, float multiplier = 1f)
	{
		// The first segment turns a quarter and the second half of the head yaw, with the opposite
		// sign: a head yaw of 40 gives -10 and -20.
		rotationEuler.y = -headAngle * multiplier;
		rotationQuaternion.eulerAngles = rotationEuler;

		tail.localRotation = rotationQuaternion;
	}
}
