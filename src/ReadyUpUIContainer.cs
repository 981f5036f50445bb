/*
 * Keeps one ReadyUpIndicator per player slot on screen for the lobby. Start creates an indicator
 * for each of the first four Players values and subscribes to the tank list and the
 * ReadyUpManager. Tank events set up or hide the slot's indicator, and ready toggles switch its
 * ready look. The manager's enable state shows the indicators of slots that have a tank. Update
 * moves the indicators each frame, since they do not update themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReadyUpUIContainer : MonoBehaviour
{
    [SerializeField]
    private TankPropertiesList tanks;
    [SerializeField]
    private ReadyUpIndicator indicatorPrefab;
    [SerializeField]
    private ReadyUpManager readyUpManager;
    private Dictionary<Players, ReadyUpIndicator> readyUpIndicators = new Dictionary<Players, ReadyUpIndicator>();

    // Slipt up for use when debugging
    private ReadyUpIndicator helperIndicator;

    // Use this for initialization
    void Start ()
    {
        tanks.OnTankAdded += OnTankAdded;
        tanks.OnTankRemoved += OnTankRemoved;

        readyUpManager.OnReadyUpToggle += ToggleReadyUI;
        readyUpManager.OnManagerActiveToggled += ToggleVisibility;

        // Indicators are made for Players values 0 to 3 up front, whether or not a tank has
        // joined.
        for (int i = 0; i < 4; i++)
        {
            CreateIndicator((Players)i);
        }
    }

    private void OnDestroy()
    {
        tanks.OnTankAdded -= OnTankAdded;
        tanks.OnTankRemoved -= OnTankRemoved;

        readyUpManager.OnReadyUpToggle -= ToggleReadyUI;
        readyUpManager.OnManagerActiveToggled -= ToggleVisibility;
    }

    private void CreateIndicator(Players player)
    {
        ReadyUpIndicator newReadyUpObject = Instantiate(indicatorPrefab, transform);

        readyUpIndicators.Add(player, newReadyUpObject);
    }

    private void ToggleVisibility(bool visible)
    {
        for(int i = 0; i < 4; i++)
        {
            Players player = (Players)i;
            // A slot is shown only when the manager becomes active and the slot has a tank; every
            // other case hides it.
            if(visible && tanks.GetTank(player) != null)
            {
                readyUpIndicators[player].ToggleActiveState(visible);
            }
            else
            {
                readyUpIndicators[player].ToggleActiveState(false);
            }
        }
    }

    private void ToggleReadyUI(Players player, bool isReady, bool fromNetworkEvent)
    {
        // helperIndicator is only a reused out target; unknown slots are ignored.
        if (readyUpIndicators.TryGetValue(player, out helperIndicator))
        {
            helperIndicator.Toggle(isReady);
        }
    }

    private void OnTankAdded(TankPropertiesContent tank)
    {
        if (readyUpIndicators.TryGetValue(tank.Player, out helperIndicator))
        {
            // Initialize points the indicator at this tank's material and transform before it is
            // shown.
            helperIndicator.Initialize(tank);
            helperIndicator.ToggleActiveState(true);
        }
    }
        
    private void OnTankRemoved(TankPropertiesContent tank)
    {
        if (readyUpIndicators.TryGetValue(tank.Player, out helperIndicator))
        {
            helperIndicator.ToggleActiveState(false);
        }
    }
    
    void Update ()
    {
        // Inactive indicators return at once; active ones move to their tank's screen position and
        // refresh their text color.
        foreach (ReadyUpIndicator indicator in readyUpIndicators.Values)
        {
            indicator.UpdateIndicator();
        }
    }
}
