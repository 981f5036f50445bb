/*
 * Spins the minigun barrel after each shot. Shoot sets the spin speed to rotateSpeed, and Update
 * decays it while rolling the barrel around z, with a small noise wobble on x and y that fades
 * along with the speed.
 */
using UnityEngine;

public class TV_Minigun : TankVisual
{
	[SerializeField] private Transform barrelRotatingPart;
	[SerializeField] private float rotateSpeed = 10f;
	
	private float rotateAroundAmount = 4f;
	private float rotateAroundSpeed = 20f;
	private float currentRotateSpeed;

	private Vector3 currentRotation;

    public override void Initialize()
    {
        base.Initialize();

		currentRotation = barrelRotatingPart.localRotation.eulerAngles;
	}

    public override void Shoot()
	{
		currentRotateSpeed = rotateSpeed;

		base.Shoot();
    }

	protected override void Update()
    {
        base.Update();

		if(currentRotateSpeed > 0)
        {
			// Speed falls by rotateSpeed per second, so the spin stops one second after the last
			// shot. For example, with a rotateSpeed of 10, half a second later the speed is 5 and
			// the wobble is halved.
			currentRotateSpeed = Mathf.Max(currentRotateSpeed - Time.deltaTime * rotateSpeed, 0);
			float speedDelta = currentRotateSpeed / rotateSpeed;

			float t = Time.time*rotateAroundSpeed;

            // Perlin noise is mapped to roughly -1..1 and scaled to 4 degrees; the pi offset gives
            // x and y different samples.
            currentRotation.x = (Mathf.PerlinNoise(t + Mathf.PI, t) * 2f - 1f) * rotateAroundAmount * speedDelta;
            currentRotation.y = (Mathf.PerlinNoise(t, t + Mathf.PI) * 2f - 1f) * rotateAroundAmount * speedDelta;
            currentRotation.z -= currentRotateSpeed * Time.deltaTime;

			// Wraps z back into the 0..360 range as it keeps decreasing.
			while (currentRotation.z < 0f)
				currentRotation.z += 360f;


			RotateBarrel();
		}
    }

	private void RotateBarrel()
    {
		barrelRotatingPart.localRotation = Quaternion.Euler(currentRotation);
    }
}
