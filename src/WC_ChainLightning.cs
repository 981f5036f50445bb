/*
 * Charges chain lightning before the shot. Shoot starts a coroutine that tells listeners the owner
 * and charge time, stuns the tank harder each frame, and then fires a pooled shot from the fixed
 * spawn point.
 */
using FMODUnity;
using System.Collections;
using UnityEngine;

public class WC_ChainLightning : Weapon
{
    [SerializeField] private float chargeUpTime = 0.5f;

    public System.Action<Players, float> OnChargeUp;
    private float timer;

    public override void Shoot(Players player, bool networkDummy = false)
    {
        StartCoroutine(ShotRoutine(player, networkDummy));
    }

    IEnumerator ShotRoutine(Players owner, bool networkDummy)
    {
        timer = 0f;

        OnChargeUp?.Invoke(owner, chargeUpTime);

        while (timer < chargeUpTime)
        {
            // Delta is read before the increment, so the first frame stuns by zero. For example, a
            // recoil of 10 halfway through the charge gives a stun of 0.5.
            float delta = timer / chargeUpTime;
            timer += Time.deltaTime;

            tankBehaviour.Stun(weaponSettings.recoil * 0.1f * delta);

            yield return null;
        }

        Shoot(networkDummy);
    }

    void Shoot(bool networkDummy)
    {
        BaseShot shot = GetPoolObject<BaseShot>(networkDummy);
        shot.transform.position = FixedSpawnPoint;
        var rot = Quaternion.LookRotation(spawnPoint.transform.forward);
        shot.transform.rotation = rot;

        shot.Owner = owner;
        shot.gameObject.SetActive(true);

        base.Shoot(owner);
    }
}
