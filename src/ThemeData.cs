/*
 * Serializable pairing of a Theme with its list of level text assets, editable in the Inspector
 * and readable or writable through properties.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ThemeData
{
    [SerializeField]
    private Theme theme;

    [SerializeField]
    private List<TextAsset> levels;

    public ThemeData(Theme theme, List<TextAsset> lvls)
    {
        this.theme = theme;
        this.levels = lvls;
    }

    public Theme Theme
    {
        get { return theme; }
        set { theme = value; }
    }

    public List<TextAsset> Levels
    {
        get { return levels; }
        set { levels = value; }
    }
}
