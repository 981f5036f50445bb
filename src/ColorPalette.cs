/*
 * Read-only palette asset that names a color scheme by display name and key. It also holds a
 * texture and rim, silhouette, energy and text colors, all set in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ColorPalette", menuName = "Scriptable Object/Special/Color Palette", order = 1)]
public class ColorPalette : ScriptableObject
{
    [Header("Name")]
    [SerializeField] private string paletteName = "Palette";
    [SerializeField] private string paletteKey = "palette_key";

    [Header("Texture")]
    [SerializeField] private Texture2D paletteTexture;

    [Header("Color")]
    [SerializeField] private Color rimColor;
    [SerializeField] private Color silhouetteColor;
    /// <summary>
    /// ColorUsage(true, true) shows alpha and allows HDR values above 1 in the picker, so this
    /// color can exceed plain white.
    /// </summary>
    [SerializeField] [ColorUsage(true, true)] private Color energyColor;
    [SerializeField] private Color textColor;

    #region Accessor

    public string Name { get { return paletteName; } }
    public string Key { get { return paletteKey; } }
    public Texture2D Texture { get { return paletteTexture; } }
    public Color RimColor { get { return rimColor; } }
    public Color SilhouetteColor { get { return silhouetteColor; } }
    public Color EnergyColor { get { return energyColor; } }
    public Color TextColor { get { return textColor; } }

    #endregion
}
