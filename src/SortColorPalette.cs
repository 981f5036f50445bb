/*
 * Orders palettes by silhouette color in HSV: hue first, then saturation, then value.
 */
using System.Collections.Generic;
using UnityEngine;

public class SortColorPalette : IComparer<ColorPalette>
{
	public int Compare(ColorPalette x, ColorPalette y)
	{
		float xH, xS, xV;
		Color.RGBToHSV(x.SilhouetteColor, out xH, out xS, out xV);
		float yH, yS, yV;
		Color.RGBToHSV(y.SilhouetteColor, out yH, out yS, out yV);

		int result = FloatComparer(xH, yH);

		if (result == 0)
		{
			result = FloatComparer(xS, yS);

			if (result == 0)
			{
				result = FloatComparer(xV, yV);

				if (result == 0)
				{
					result = 1;
				}
			}
		}
		return result;
	}

    /// <summary>
    /// Plain three-way float comparison. For example, hues 0.2 and 0.5 give -1, which places x
    /// first.
    /// </summary>
    int FloatComparer(float x, float y)
	{
		if (x > y)
		{
			return 1;
		}
		else if (x < y)
		{
			return -1;
		}
		return 0;
	}
}
