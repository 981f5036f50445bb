/*
 * Chooses which of three camera strategies drives the camera, and passes tanks added to or removed
 * from the shared tank list on to whichever strategy is active. Awake subscribes to the list's
 * events and initializes all three strategies disabled with the same camera and list. It then
 * starts in the multiple-target style. Each Switch method records the style and raises
 * OnTargetStyleChanged, configures the chosen strategy, and then makes it current, so only one
 * strategy is enabled at a time. Update and FixedUpdate only delegate to the current strategy.
 */
using System;
using UnityEngine;
using Rewired;

public class CameraStrategyManager : MonoBehaviour
{
    public enum TargetStyle
    {
        SINGLE_TARGET_WITH_BOUNDS,
        SINGLE_TARGET_WITHOUT_BOUNDS,
        FREE_CAM_TARGETED,
        FREE_CAM_NO_TARGET,
        MULTIPLE
    };

    private TargetStyle targetStyle = TargetStyle.MULTIPLE;

    [Header("Strategies")]
    [SerializeField]
    private CameraStrategy_MultipleTargets strategyMultipleTargets;

    [SerializeField]
    private CameraStrategy_SingleTarget strategySingleTarget;

    [SerializeField]
    private CameraStrategy_FreeCam strategyFreeCam;

    /// <summary>
    /// Stays null until Awake runs SwitchToMultiplieTargetStyle; Update and FixedUpdate dereference
    /// it without a check.
    /// </summary>
    private CameraStrategy currentStrategy;
    private int currentSingleTarget;

    [Header("Base References")]
    [SerializeField]
    private TankPropertiesList tankList;

    [SerializeField]
    private Camera myCamera;

    public Action<TargetStyle> OnTargetStyleChanged;

    public void Awake()
    {
        tankList.OnTankAdded += AddTarget;
        tankList.OnTankRemoved += RemoveTarget;

        // Every strategy starts disabled so that SetNewStrategy alone decides which one gets
        // Enable.
        strategyMultipleTargets.Initialize(false, myCamera, tankList);
        strategySingleTarget.Initialize(false, myCamera, tankList);
        strategyFreeCam.Initialize(false, myCamera, tankList);

        SwitchToMultiplieTargetStyle();
    }

    public void OnDestroy()
    {
        tankList.OnTankAdded -= AddTarget;
        tankList.OnTankRemoved -= RemoveTarget;
    }

    public void Update()
    {
        currentStrategy.UpdateStrategy();
    }

    public void FixedUpdate()
    {
        currentStrategy.FixedUpdateStrategy();
    }

    private void SetNewStrategy(CameraStrategy strategy)
    {
        // Both single-target styles share one strategy, as do both free-cam styles, so switching
        // between them skips Disable and Enable and only the toggle set just before takes effect.
        if (strategy != currentStrategy)
        {
            // Null on the first call from Awake, when there is nothing to disable yet.
            if (currentStrategy != null)
            {
                currentStrategy.Disable();
            }

            currentStrategy = strategy;
            currentStrategy.Enable();
        }
    }

    public void AddTarget(TankPropertiesContent tank)
    {
        // Only the active strategy is told about new tanks; the multiple-target strategy catches
        // up when SwitchToMultiplieTargetStyle refills it from the list.
        currentStrategy.AddTarget(tank.Tank.gameObject);
    }

    public void RemoveTarget(TankPropertiesContent tank)
    {
        currentStrategy.RemoveTarget(tank.Tank.gameObject);
    }

    public void SwitchToSingleTargetStyleWithBounds()
    {
        ChangeTargetStyle(TargetStyle.SINGLE_TARGET_WITH_BOUNDS);

        // Set regardless of whether the single-target strategy is already current, because
        // SetNewStrategy does nothing in that case.
        strategySingleTarget.ToggleBoundsIgnore(false);

        SetNewStrategy(strategySingleTarget);
    }

    public void SwitchToSingleIgnoreBoundsTargetStyle()
    {
        ChangeTargetStyle(TargetStyle.SINGLE_TARGET_WITHOUT_BOUNDS);

        strategySingleTarget.ToggleBoundsIgnore(true);

        SetNewStrategy(strategySingleTarget);
    }

    public void SwitchToFreeCam()
    {
        ChangeTargetStyle(TargetStyle.FREE_CAM_NO_TARGET);

        strategyFreeCam.ToggleTargeting(false);

        SetNewStrategy(strategyFreeCam);
    }

    public void SwitchToTargetedFreeCam()
    {
        ChangeTargetStyle(TargetStyle.FREE_CAM_TARGETED);

        strategyFreeCam.ToggleTargeting(true);

        SetNewStrategy(strategyFreeCam);
    }

    public void SwitchToMultiplieTargetStyle()
    {
        ChangeTargetStyle(TargetStyle.MULTIPLE);

        // Refills from the whole list, skipping entries whose tank is null, since this strategy
        // got no add or remove calls while another one was active.
        foreach (TankPropertiesContent tank in tankList.Variable)
        {
            if (tank.Tank != null)
            {
                strategyMultipleTargets.AddTarget(tank.Tank.gameObject);
            }
        }

        SetNewStrategy(strategyMultipleTargets);
    }

    private void ChangeTargetStyle(TargetStyle targetStyle)
    {
        this.targetStyle = targetStyle;

        // Raised on every switch, even when the style is unchanged.
        if (OnTargetStyleChanged != null)
        {
            OnTargetStyleChanged(this.targetStyle);
        }
    }
}
