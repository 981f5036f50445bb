using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the camera strategies. CameraStrategyManager initializes every strategy with the camera
/// and the tank list, keeps one enabled, drives it from its own Update and FixedUpdate and forwards
/// tanks to it as targets.
/// </summary>
public abstract class CameraStrategy : MonoBehaviour
{
    /// <summary>
    /// Lerp factor of the rig towards its target position, per second.
    /// </summary>
    [SerializeField]
    protected float moveSpeed = 10;

    protected Camera myCamera;
    protected TankPropertiesList tankList;
    protected List<GameObject> targets = new List<GameObject>();

    /// <summary>
    /// The camera's field of view when the strategy was initialized, restored by strategies that
    /// change it.
    /// </summary>
    protected float initialFOV;

    public virtual void Initialize(bool enabled, Camera camera, TankPropertiesList tankList)
    {
        myCamera = camera;
        this.tankList = tankList;
        initialFOV = camera.fieldOfView;
        this.enabled = enabled;
    }

    public abstract void UpdateStrategy();

    public abstract void FixedUpdateStrategy();

    public virtual void Enable()
    {
        enabled = true;
    }

    public virtual void Disable()
    {
        enabled = false;
    }

    public virtual void Terminate()
    {
        ClearTargets();
    }

    public virtual void AddTarget(GameObject target)
    {
        targets.Add(target);
    }

    public virtual void RemoveTarget(GameObject target)
    {
        targets.Remove(target);
    }

    public void ClearTargets()
    {
        targets.Clear();
    }
}
