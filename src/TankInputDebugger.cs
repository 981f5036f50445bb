/*
 * Draws a debug trail of indicator images for each tank, running on screen from the tank's turret
 * middle toward the mouse cursor. Start subscribes to tank additions and also handles the tanks
 * already in the list. Each tank gets five indicators, stored by player. Update repositions them
 * every frame.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class TankInputDebugger : MonoBehaviour
{
	[SerializeField] private TankPropertiesList tankList;
    [SerializeField] private Image indicatorPrefab;
    /// <summary>
    /// Keyed by player, so adding a second tank with the same player makes Dictionary.Add throw.
    /// </summary>
    [SerializeField] private Dictionary<Players, DebugData> indicators = new Dictionary<Players, DebugData>();

    private Camera mainCamera;

    public struct DebugData 
    {
        public List<Image> indicators;
        public Transform followTransform;

        public DebugData(List<Image> indicators, Transform followTransform)
        {
            this.indicators = indicators;
            this.followTransform = followTransform;
        }
    }

	private void Start()
	{
        mainCamera = Camera.main;
		tankList.OnTankAdded += OnTankAdded;

        foreach(var tank in tankList.Variable)
        {
            OnTankAdded(tank);
        }
	}

    private void OnTankAdded(TankPropertiesContent tank)
    {
        var indicatorList = new List<Image>();
        
        for(int j = 0; j < 5; j++)
        {
            var indicator = Instantiate(indicatorPrefab, transform);
            indicatorList.Add(indicator);
        }

        var followTransform = tank.Tank.TankTurretMiddle;
        var debugData = new DebugData(indicatorList, followTransform);
        indicators.Add(tank.Player, debugData);
    }

    private void UpdateIndicatorPosition(TankPropertiesContent tank)
    {
        if(indicators.TryGetValue(tank.Player, out DebugData data))
        {
            var screenAimingPoint = mainCamera.WorldToScreenPoint(data.followTransform.position);
            var length = Input.mousePosition - screenAimingPoint;
            for(int i = 0; i < data.indicators.Count; i++)
            {
                // Indicator i sits at fraction i/Count of the way to the cursor. With five
                // indicators they land at 0, 0.2, 0.4, 0.6 and 0.8 of the span, so none reaches
                // the cursor itself.
                data.indicators[i].rectTransform.position = screenAimingPoint + length * (i / (float)data.indicators.Count); ;
            }
        }
    }

    private void Update()
    {
        foreach(var tank in tankList.Variable)
        {
            UpdateIndicatorPosition(tank);
        }
    }
}
