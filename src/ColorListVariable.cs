/*
 * Runtime list of colors whose Variable property reads and replaces the base list directly.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Color List", menuName = "Scriptable Object/Collection/Color List", order = 1)]
public class ColorListVariable : RuntimeSet<Color>
{
    public List<Color> Variable
    {
        get { return list; }
        set { list = value; }
    }
}
