using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bookkeeping of one fired shot for the weapon stats. It follows its shot until the shot is
/// destroyed or terminated, collects the impacts of the shot and of its sub-shots (cluster
/// grenades, fragments, bombs), and once all of them are done a main shot reports itself to
/// Stats_Weapon and a sub-shot hands its impacts to its parent.
/// </summary>
public class ShotInfo
{
    /// <summary>
    /// Live subscriptions, shown by Debug_Stats to spot shots that are never finished.
    /// </summary>
    public static int totalShotInfoSubscriptions = 0;
    public static int totalSubShotSubscriptions = 0;

    public Players player = Players.NONE;
    public int weaponID;
    public WeaponFireType weaponFireType = WeaponFireType.NONE;
    public List<ImpactData.SingleData> impactData = new List<ImpactData.SingleData>();

    private BaseShot shot;
    private bool mainShot = true;
    private bool shotDone = true;
    private bool finished;
    private int runningSubShots;
    private ShotInfo parent;

    /// <summary>
    /// A shot info without a shot of its own, e.g. for a salvo whose shots are all sub-shots.
    /// </summary>
    public ShotInfo()
    {
    }

    /// <summary>
    /// Becomes the shot's ShotInfo and follows it until it is destroyed. Only a main shot reports
    /// to the stats; a sub-shot reports to the ShotInfo it is added to.
    /// </summary>
    public ShotInfo(BaseShot shot, Players player, WeaponFireType weaponFireType, int weaponID, bool mainShot)
    {
        this.player = player;
        this.weaponFireType = weaponFireType;
        this.weaponID = weaponID;
        this.mainShot = mainShot;
        this.shot = shot;
        shotDone = false;

        shot.SetShotInfo(this);
        shot.OnShotDestroyed += ShotDestroyed;
        totalShotInfoSubscriptions++;
    }

    public void AddSubshot(ShotInfo subShot)
    {
        subShot.parent = this;
        runningSubShots++;
        totalSubShotSubscriptions++;
    }

    /// <summary>
    /// Ends the shot's own part now, keeping the impacts collected so far.
    /// </summary>
    public void Terminate()
    {
        if (shotDone)
        {
            return;
        }

        shot.OnShotDestroyed -= ShotDestroyed;
        totalShotInfoSubscriptions--;
        shotDone = true;
        TryFinish();
    }

    private void ShotDestroyed(BaseShot destroyedShot)
    {
        impactData.AddRange(destroyedShot.impactData.data);
        Terminate();
    }

    private void SubShotFinished(ShotInfo subShot)
    {
        impactData.AddRange(subShot.impactData);
        runningSubShots--;
        totalSubShotSubscriptions--;
        TryFinish();
    }

    private void TryFinish()
    {
        if (finished || !shotDone || runningSubShots > 0)
        {
            return;
        }

        finished = true;

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SHOTINFO))
        {
            Debug.Log("ShotInfo finished: weapon " + weaponID + " of " + player + ", impacts " + impactData.Count);
        }

        if (parent != null)
        {
            parent.SubShotFinished(this);
        }
        else if (mainShot)
        {
            Tanknarok.Stats.Stats_Weapon.UpdateStats(this);
        }
    }
}
