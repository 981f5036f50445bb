/*
 * Links an egg projectile to a KrokogatorBehaviour creature: the shot's ShotInfo is handed to the
 * creature whenever either one is set, and when the egg is destroyed on the server the creature is
 * moved to the impact point. Each physics step applies the shot's own gravity force and runs a
 * linecast collision check, and each frame advances the lifetime timer.
 */
using UnityEngine;
using Tanknarok.Network;

public class KrokogatorEggShot : BaseShot
{

    public KrokogatorBehaviour krokogator;
    public KrokogatorBehaviour Krokogator
    {
        set
        {
            krokogator = value;
            if (shotInfo != null)
            {
                shotInfo.Terminate();
            }
            // The setter dereferences value without a check, so it must never be given null.
            krokogator.ShotInfo = shotInfo;
        }
    }

    public override void DestroyShot(Vector3 pointOfDestruction)
    {
        if (BoltNetwork.IsServer && krokogator != null)
        {
            // Example: destruction at (4, 0, -2) places the creature at (4, 0.3, -2).
            Vector3 newPos = new Vector3(pointOfDestruction.x, pointOfDestruction.y + 0.3f, pointOfDestruction.z);
            krokogator.transform.position = newPos;
        }

        if (shotInfo != null)
        {
            shotInfo.Terminate();
        }

        base.DestroyShot(pointOfDestruction);
    }

    public override void SetShotInfo(ShotInfo info)
    {
        if (info == null && TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS))
        {
            Debug.LogError("ShotInfo of KrokogatorEggShot is null");
        }

        if (krokogator != null)
        {
            if (shotInfo != null)
            {
                shotInfo.Terminate();
            }
            krokogator.ShotInfo = info;
        }

        base.SetShotInfo(info);
    }

    void FixedUpdate()
    {
        // Scaling gravity by mass gives gravity's acceleration whatever the rigidbody's mass.
        rbody.AddForce(Physics.gravity * rbody.mass);
        RaycastCollision(ShotCollisionMethod.LINECAST);
    }

    void Update()
    {
        UpdateLifeTimer();
    }
}
