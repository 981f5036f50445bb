/*
 * Recolors every ColorChanger under this object whenever a tank's player material changes.
 * Initialize subscribes one cached delegate to the tank's material event, collects the changers in
 * the hierarchy, and applies the current color once. Terminate must receive the same tank so that
 * the same delegate is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorChangeListener : MonoBehaviour
{
    public Action<TankPropertiesContent> OnChangeColor;

    private List<ColorChanger> colorChangers = new List<ColorChanger>();

    public void Initialize(TankPropertiesContent tank)
    {
        if(tank == null)
        {
            Debug.LogError("ColorChangeListener has a NullReference to tank");
            return;
        }

        // The delegate is created only once, so Terminate's -= removes exactly the instance that
        // was added, and a repeated Initialize does not subscribe a second distinct handler.
        if (OnChangeColor == null)
        {
            OnChangeColor = (TankPropertiesContent tankFromAction) =>
                   {
                       ColorChangerUtils.ChangeColor(tankFromAction, ref colorChangers);
                   };
        }

        tank.OnPlayerMaterialUpdated += OnChangeColor;

        ColorChangerUtils.FindColorChangers(transform, ref colorChangers);

        ColorChangerUtils.ChangeColor(tank, ref colorChangers);
    }

    public void Terminate(TankPropertiesContent tank)
    {
        tank.OnPlayerMaterialUpdated -= OnChangeColor;
    }
}
