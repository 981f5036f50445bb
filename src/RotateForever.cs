using UnityEngine;

// Script that rotates the object with a set velocity.

public class RotateForever : MonoBehaviour
{
    private enum Axis {X, Y, Z};
    [SerializeField]
    //choose axis to rotate around.
    private Axis axis = Axis.Y;
    public float rotationsPerSecond = 1f;
    // if true, rotate the opposite direction on the same axis.
    [SerializeField]
    private bool reverse = false;

	// Update is called once per frame
	void Update ()
    {
        Rotate();
	}

    void Rotate()
    {
        float refl = reverse ? -1 : 1;
        // For example, 1 rotation per second at 60 fps turns 6 degrees per frame; reverse flips
        // the sign.
        float amount = (rotationsPerSecond) * 360f * Time.deltaTime * refl;

        switch (axis)
        {
            default:
                break;
            case (Axis.X):
                // Rotation is around the local axis, since Rotate uses self space by default.
                transform.Rotate(amount, 0, 0);
                break;
            case (Axis.Y):
                transform.Rotate(0, amount, 0);
                break;
            case (Axis.Z):
                transform.Rotate(0, 0, amount);
                break;
        }
    }
}
