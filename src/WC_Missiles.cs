/*
 * Fires a salvo from a coroutine, one missile from each child of the spawn point in order, with
 * rapidShotDelay seconds between them. Each missile's velocity is randomized from a seed that this
 * weapon copies and increments after every missile. Activating again mid-salvo re-arms the weapon
 * and keeps it active past the current salvo; otherwise the salvo ends with base deactivation.
 * Level loads and disabling force a deactivation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WC_Missiles : Weapon
{
    [SerializeField]
    private List<Transform> shotSpawnPoints     = new List<Transform>();
    [SerializeField]
    private IntVariable rngSeed                 = null;

    private bool keepActiveAfterFinish          = false;

    private Action<Theme, string> OnLevelFinishedLoading = null;

    private void LevelLoaded()
    {
        Deactivate(true);
    }

    public override void Initialize(TankPropertiesContent tankProperties, int weaponID)
    {
        base.Initialize(tankProperties, weaponID);

        if (OnLevelFinishedLoading == null)
        {
            // Created once and cached so the same delegate instance can be removed in OnDestroy.
            OnLevelFinishedLoading = new Action<Theme, string>((theme, level) => { LevelLoaded(); });
        }

        LevelManager.OnLevelFinishLoading += OnLevelFinishedLoading;

        // Instantiate the rngSeed.Variable so the modifications are local
        rngSeed = Instantiate(rngSeed);

        foreach (Transform child in spawnPoint)
        {
            shotSpawnPoints.Add(child);
        }
    }
    public override void Activate()
    {
        if(Active)
        {
            hasFired = false;
            keepActiveAfterFinish = true;
            return;
        }

        base.Activate();
    }

    private IEnumerator ShotRoutine(Players owner, bool networkDummy)
    {
        hasFired = true;

        ShotInfo shotInfo = new ShotInfo();
        bool firstMissile = true;         

        // The salvo stops early if the object goes inactive or the weapon is no longer Active.
        for (int i = 0; i < shotSpawnPoints.Count && gameObject.activeSelf && Active; i++)
        {
            Transform point = shotSpawnPoints[i];

            SC_Missile shot = Shoot(point, networkDummy);
            SetupShotInfoForDelayedShots(shot, ref firstMissile, shotInfo);
            
            yield return new WaitForSeconds(weaponSettings.rapidShotDelay);
        }

        // A re-activation during the salvo skips the deactivation once, leaving the weapon ready
        // for the next salvo.
        if (keepActiveAfterFinish)
        {
            keepActiveAfterFinish = false;
        }
        else
        {
            base.Deactivate();
        }
    }

    private SC_Missile Shoot(Transform spawnPoint, bool networkDummy)
    {
        var shot = GetPoolObject<SC_Missile>(networkDummy, false);
        shot.transform.position = spawnPoint.position;

        newdir = spawnPoint.transform.forward;
        rot = Quaternion.LookRotation(newdir);

        shot.transform.rotation = rot;

        // Set the random seed so all weapons are shot with the same offset
        UnityEngine.Random.InitState(rngSeed.Variable);
        velocity = shot.RandomizeMissileVelocity(rngSeed.Variable);
        rngSeed.Variable++;

        // Calculate a random velocity that stays within a range to prevent missiles from colliding
        shot.SetVelocity(velocity + (velocity * movementMultiplier));
        shot.Owner = owner;
        shot.gameObject.SetActive(true);

        base.Shoot(owner);

        return shot;
    }
    private void OnDestroy()
    {
       LevelManager.OnLevelFinishLoading -= OnLevelFinishedLoading;
    }

    private void OnDisable()
    {
        Deactivate(true);
    }

    public override void Deactivate(bool force = false)
    {
        // Unforced calls after firing are ignored so a running salvo can finish; the salvo
        // deactivates through base.Deactivate itself.
        if(hasFired == false || force)
        {
            base.Deactivate(force);
        }
    }

    public override void Shoot(Players owner, bool networkDummy = false)
    {
        StartCoroutine(ShotRoutine(owner, networkDummy));
    }
}
