/*
 * Drives the rocket engine visuals for super speed. Shoot and StopShooting start and stop every
 * engine's boost, Activate and Deactivate set direction and switch the engines on or off, and
 * Update turns the thrusters toward the tank's travel direction before running the base animation
 * steps.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(WC_SuperSpeed))]
public class TV_SuperSpeed : TankVisual
{
	[Header("Rocket Engines Special")]
    [SerializeField] List<RocketEngine> rocketEngines = new List<RocketEngine>();

	private float rotation = 0f;
	private Vector3 lastPosition;

    public override void Initialize()
    {
        base.Initialize();

		visualRoot.gameObject.SetActive(true);
        foreach (var item in rocketEngines)
            item.Initialize();
    }

    public override void Shoot()
    {
        base.Shoot();

		foreach (var item in rocketEngines)
			item.StartBoost();
    }

    public override void StopShooting()
    {
        base.StopShooting();

		foreach (var item in rocketEngines)
			item.StopBoost();
	}

    public override void Activate()
	{
		// This does not call the base Activate; it sets direction and plays the install sound
		// itself.
		direction = 1;

		foreach (var item in rocketEngines)
            item.Activate();

		PlaySound(weaponSettings.installSnd);
	}

	public override void Deactivate(bool hardReset = false)
	{
		direction = -1;

		foreach (var item in rocketEngines)
			item.Deactivate();
	}

	void Update()
	{
		Vector3 dif = transform.position - lastPosition;
		// lastPosition only moves once the tank is more than 0.04 units away from it, so slow
		// drift adds up over several frames before the facing is tested.
		if(dif.magnitude > 0.04f)
        {
			float angle = Vector3.Dot(transform.forward, dif);
			SetRotation(angle);

			lastPosition = transform.position;
		}

		RotateThrusters();
		UpdateAnimationTimer();
		BarrelAnimation();
		CheckGameObjectDeactivation();
	}

	private void RotateThrusters()
    {
		// Lerping by deltaTime times 10 closes roughly a sixth of the gap each frame at 60 fps.
		visualRoot.localRotation = Quaternion.Lerp(visualRoot.localRotation, Quaternion.Euler(Vector3.right*rotation), Time.deltaTime*10f);
    }

	private void SetRotation(float direction)
    {
		// Moving backwards turns the thrusters 180 degrees; a zero dot product keeps the last
		// rotation.
		if(direction < 0f)
        {
			rotation = 180f;
			return;
        }
		else if(direction > 0f)
        {
			rotation = 0f;
        }
    }
}
