/*
 * Animates the egg launcher. Each shot resets a reload timer, and every frame until the timer
 * reaches the weapon's fire rate, the arm angle and the dummy egg's scale follow two curves over
 * the normalised time.
 */
using UnityEngine;

public class TV_Krokogator : TankVisual
{
	[Header("Krokogator Launcher")]
	[SerializeField] private Transform launcherArm;
	[SerializeField] private AnimationCurveVariable rotationCurve;
	[SerializeField] private Transform dummyEgg;
	[SerializeField] private AnimationCurveVariable dummyEggScaleCurve;

	private float maxArmRotationAngle = 60f;
	private Vector3 localRotationAngles = Vector3.zero;
	private int shotsLeft;
	private float reloadTimer;
	private float duration;

    public override void Activate()
    {
        // Activate starts with the timer full, so the arm and egg are drawn at the end of their
        // curves.
        duration = weaponSettings.fireRate;
        shotsLeft = weaponSettings.ammo;

        reloadTimer = duration;
        EvaluateCurves();
        
        base.Activate();
    }

    public override void Shoot()
	{
		reloadTimer = 0f;
		shotsLeft--;

		dummyEgg.localScale = Vector3.zero;

		base.Shoot();
	}

    protected override void Update()
    {
        // Only VisualUpdate runs here, without the base Update.
        VisualUpdate();
    }
    protected override void VisualUpdate()
    {
        base.VisualUpdate();

        if (reloadTimer < duration)
			EvaluateCurves();
    }

	private void EvaluateCurves()
    {
		// The timer is clamped to duration. For example, with a fire rate of 2, one second after a
		// shot normTime is 0.5 and the arm sits at 60 times the curve value there.
		reloadTimer = Mathf.Min(duration, reloadTimer + Time.deltaTime);
		float normTime = reloadTimer / duration;
		float rotDelta = rotationCurve.Variable.Evaluate(normTime);
		localRotationAngles.x = maxArmRotationAngle * rotDelta;
		launcherArm.localEulerAngles = localRotationAngles;

		// Once the ammo is spent, the egg stays at the zero scale that Shoot gave it.
		if(shotsLeft > 0)
        {
			float eggSizeDelta = dummyEggScaleCurve.Variable.Evaluate(normTime);
			dummyEgg.localScale = Vector3.one * eggSizeDelta;
		}
	}
}
