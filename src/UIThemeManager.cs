/*
 * Points UI elements at the active UITheme asset. Callers read colors or the background sprite
 * through the two getters, keyed by UIThemeProperty. SetUITheme swaps the active theme and raises
 * OnUIThemeUpdated, so listeners can read the new values.
 */
using UnityEngine;

[ExecuteInEditMode]
[CreateAssetMenu(fileName = "UI Theme Manager", menuName = "Scriptable Object/Special/UI Theme Manager", order = 1)]
public class UIThemeManager : ScriptableObject
{
    [SerializeField]
    public UITheme uITheme;

    public System.Action OnUIThemeUpdated;

    public Color GetColorProperty(UITheme.UIThemeProperty property)
    {
        // Black is returned for any property that has no color, such as backgroundImage.
        Color color = Color.black;

        // Every color case reads uITheme directly, so a theme must be assigned before any color is
        // requested.
        switch (property)
        {
            case UITheme.UIThemeProperty.fontPrimary:
                color = uITheme.fontColorPrimary;
                break;
            case UITheme.UIThemeProperty.fontSecondary:
                color = uITheme.fontColorSecondary;
                break;
            case UITheme.UIThemeProperty.fontThirtiary:
                color = uITheme.fontColorThirtiary;
                break;
            case UITheme.UIThemeProperty.labelPrimary:
                color = uITheme.labelColorPrimary;
                break;
            case UITheme.UIThemeProperty.labelSecondary:
                color = uITheme.labelColorSecondary;
                break;
            case UITheme.UIThemeProperty.labelThirtiary:
                color = uITheme.labelColorThirtiary;
                break;
            case UITheme.UIThemeProperty.incrementalBarFillPrimary:
                color = uITheme.incrementalBarFillColorPrimary;
                break;
            case UITheme.UIThemeProperty.incrementalBarFillSecondary:
                color = uITheme.incrementalBarFillColorSecondary;
                break;
            case UITheme.UIThemeProperty.incrementalBarBackdrop:
                color = uITheme.incrementalBarBackdropColor;
                break;
            default:
                break;
        }
        return color;
    }

    public Sprite GetImageProperty(UITheme.UIThemeProperty property)
    {
        // Only backgroundImage maps to a sprite; every other property gives null.
        Sprite sprite = null;

        switch (property)
        {
            case UITheme.UIThemeProperty.backgroundImage:
                sprite = uITheme.backgroundImage;
                break;
            default:
                break;
        }

        return sprite;
    }

    public void SetUITheme(UITheme theme)
    {
        uITheme = theme;
        // The event fires after the new theme is stored, so listeners calling the getters see it;
        // it also fires when the same theme is set again.
        OnUIThemeUpdated?.Invoke();
    }
}
