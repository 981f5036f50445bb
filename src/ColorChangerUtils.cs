/*
 * Static helpers that gather ColorChanger components from a transform hierarchy and push a tank's
 * color to each of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorChangerUtils : MonoBehaviour
{
    /// <summary>
    /// Walks depth-first: the current node is checked first, then each child recursively, and every
    /// changer found is initialized as it is added. The list is appended to, not cleared.
    /// </summary>
    public static void FindColorChangers(Transform currentTransform, ref List<ColorChanger> colorChangers)
    {
        ColorChanger result = currentTransform.GetComponent<ColorChanger>();
        if (result != null)
        {
            colorChangers.Add(result);
            result.Initialize();
        }

        foreach (Transform child in currentTransform)
        {
            FindColorChangers(child, ref colorChangers);
        }
    }

    public static void ChangeColor(TankPropertiesContent tank, ref List<ColorChanger> colorChangers)
    {
        foreach (ColorChanger colorChanger in colorChangers)
        {
            colorChanger.ChangeColor(tank);
        }
    }
}
