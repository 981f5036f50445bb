/*
 * Holds one UI look as an asset: a theme value, a background sprite, and primary to tertiary
 * colors for fonts, labels and incremental bars.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UI Theme", menuName = "Scriptable Object/Special/UI Theme", order = 1)]
public class UITheme : ScriptableObject
{
    /// <summary>
    /// These are the keys for asking UIThemeManager for a field; backgroundImage is read as a
    /// sprite and every other key as a color.
    /// </summary>
    public enum UIThemeProperty
    {
        backgroundImage,
        fontPrimary,
        fontSecondary,
        fontThirtiary,
        labelPrimary,
        labelSecondary,
        labelThirtiary,
        incrementalBarFillPrimary,
        incrementalBarFillSecondary,
        incrementalBarBackdrop
    } 

    [Header("Theme")]
    public Theme theme;

    [Header("Background")]
    public Sprite backgroundImage;

    [Header("Font")]
    public Color fontColorPrimary;
    public Color fontColorSecondary;
    public Color fontColorThirtiary;

    [Header("Label")]
    public Color labelColorPrimary;
    public Color labelColorSecondary;
    public Color labelColorThirtiary;

    [Header("Incremental bar")]
    public Color incrementalBarFillColorPrimary;
    public Color incrementalBarFillColorSecondary;
    public Color incrementalBarBackdropColor;
}
