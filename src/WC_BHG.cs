/*
 * Charges the BHG before firing. Shoot starts a coroutine that raises OnChargeUp and waits
 * chargeUpTime seconds. On the server it then spawns a networked shot at the fixed spawn point,
 * stuns the tank by a tenth of the recoil, and gives the shot its initial velocity.
 */
using System.Collections;
using UnityEngine;

public class WC_BHG : Weapon
{
    [SerializeField] private float chargeUpTime = 0.5f;
    public System.Action<float> OnChargeUp;
    private float timer;

    public override void Activate()
    {
        base.Activate();
    }
    
    public override void Shoot(Players player, bool networkDummy = false)
    {
        StartCoroutine(ShotRoutine(player, networkDummy));
    }

    IEnumerator ShotRoutine(Players owner, bool networkDummy)
    {
        // The timer is a single field, so a new shot also restarts it for any charge still
        // running.
        timer = 0f;

        OnChargeUp?.Invoke(chargeUpTime);

        while (timer < chargeUpTime)
        {
            timer += Time.deltaTime;

            yield return null;
        }

        Shoot(networkDummy);
    }

    void Shoot(bool networkDummy)
    {
        // Clients skip the spawn but still reach base.Shoot.
        if (weaponSettings.shotPool != null && BoltNetwork.IsServer)
        {
            newdir = spawnPoint.transform.forward;
            rot = Quaternion.LookRotation(newdir);

            var shot = Network_BoltPrefabFactory.CreateNetworkObject(BoltPrefabs.Shot_BHG, null, FixedSpawnPoint, rot, null).networkObject.GetComponent<SC_BHG>();

            SetupShotInfo(shot);

            tankBehaviour.Stun(weaponSettings.recoil * 0.1f);

            velocity = shot.InitialVelocity;
            shot.SetVelocity(velocity);
            shot.Owner = owner;
        }

        base.Shoot(owner);
    }
}
