/*
 * Fires pooled minigun shots that follow the barrel and hands each one a spread multiplier that
 * grows while firing and shrinks afterwards. Update moves a timer up at normal speed while
 * shooting and down four times as fast once stopped, and maps it linearly to a spread from 0.1 to
 * 1.
 */
using UnityEngine;

public class WC_Minigun : Weapon
{
    [SerializeField]
    private float timeToMaxMultiplier = 0.8f;

    private float spreadMultiplier      = 0;
    private float timer                 = 0;
    private bool shooting               = false;

    public override void Activate()
    {
        base.Activate();

        shooting = false;
    }


    public override void Shoot(Players player, bool networkDummy = false)
    {
        shooting = true;

        var shot = GetPoolObject<SC_Minigun>(networkDummy);
        shot.transform.position = FixedSpawnPoint;

        newdir = spawnPoint.transform.forward;
        rot = Quaternion.LookRotation(newdir);

        shot.transform.rotation = rot;
        shot.Owner = owner;
        shot.SetBarrelToFollow(spawnPoint);
        shot.CalculateFireRate(weaponSettings.fireRate);
        shot.SetShotSnd(WeaponSetting.shootSnd);
        shot.SetSpreadMultiplier(spreadMultiplier);
        shot.gameObject.SetActive(true);

        base.Shoot(player, networkDummy);
    }

    public override void StopShooting()
    {
        shooting = false;

        base.StopShooting();
    }

    public override void Deactivate(bool force = false)
    {
        shooting = false;
        base.Deactivate(force);
    }

    private void Update()
    {
        if((shooting && timer < timeToMaxMultiplier) || (!shooting && timer > 0))
        {
            float multiplier = shooting ? 1 : -4;

            // With timeToMaxMultiplier 0.8, spread reaches 1 after 0.8 s of firing and falls back
            // to 0.1 within 0.2 s of stopping; timer 0.4 gives 0.55.
            timer = Mathf.Clamp(timer +( Time.deltaTime *multiplier), 0, timeToMaxMultiplier);
            float t = timer / timeToMaxMultiplier;
            spreadMultiplier = Mathf.Lerp(0.1f, 1f, t);
        }
    }
}
