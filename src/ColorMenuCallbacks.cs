/*
 * Hands out palette colors as keys, tracking taken palette indexes as a list of flags. At Bolt
 * start it adds one free flag per palette, claims the first free index for the host and sends it
 * to everyone. HandleNewConnection gives each new connection the next free index. A
 * ColorChangeEvent frees the sender's index, walks left or right to the next free one and sends
 * the new key back only to that sender.
 */
using System.Collections.Generic;
using Bolt;
using UnityEngine;



public class ColorMenuCallbacks : GlobalEventListener
{
    private List<ColorPalette> colorPalettes = new List<ColorPalette>();

    [SerializeField]
    private List<bool> usedMaterials = new List<bool>();

    public override void OnEvent(ColorChangeEvent evnt)
    {
        string key = evnt.CurrentColorKey;
        Direction dir = (Direction)evnt.Direction;

        if (dir != Direction.LEFT && dir != Direction.RIGHT)
        {
            return;
        }

        int currentIndex = ColorMenu.Instance.GetIndexOfKey(key);
        // The key must map to a tracked index before any flag is freed.
        if (currentIndex < 0 || currentIndex >= usedMaterials.Count)
        {
            return;
        }
        
        string updatedKey = NextColor(key, dir);

        AssignColor(evnt.RaisedBy, updatedKey);
    }

    /// <summary>
    /// One free flag is added per palette; the host then takes the lowest free index and announces
    /// it to everyone, itself included.
    /// </summary>
    public override void BoltStartDone()
    {
        for (int i = 0; i < colorPalettes.Count; i++)
        {
            usedMaterials.Add(false);
        }
        
        int index = 0;
        while (usedMaterials[index])
        {
            // Adding Count before the modulo steps forward with wraparound; with 4 palettes, index
            // 3 becomes 0.
            index = (colorPalettes.Count + index + 1) % colorPalettes.Count;
        }

        usedMaterials[index] = true;

        ColorAssignEvent e = ColorAssignEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);
        e.Key = ColorMenu.Instance.GetKeyFromIndex(index);
        e.Send();
    }

    public void HandleNewConnection(BoltConnection connection)
    {
        // Without a free flag the newcomer gets no color, and the search loop below could never
        // stop.
        if (!usedMaterials.Contains(false))
        {
            return;
        }

        int index = 0;
        while (usedMaterials[index])
        {
            index = (colorPalettes.Count + index + 1) % colorPalettes.Count;
        }

        usedMaterials[index] = true;

        AssignColor(connection, ColorMenu.Instance.GetKeyFromIndex(index));
    }

    private void AssignColor(BoltConnection connection, string key)
    {
        // The key goes reliably and in order to that single connection.
        ColorAssignEvent e = ColorAssignEvent.Create(connection, ReliabilityModes.ReliableOrdered);
        e.Key = key;
        e.Send();
    }

    private string NextColor(string key, Direction dir)
    {
        int index = ColorMenu.Instance.GetIndexOfKey(key);
        int previousIndex = index;

        // Freed before the search; the search reaches the player's own color only after every other one.
        usedMaterials[previousIndex] = false;

        int updatedIndex = FindNextAvailable(index, dir);

        usedMaterials[updatedIndex] = true;

        return ColorMenu.Instance.GetKeyFromIndex(updatedIndex);
    }

    private int FindNextAvailable(int index, Direction dir)
    {
        switch (dir)
        {
            // Moving left wraps from 0 to the last palette, so with 4 palettes, 0 becomes 3.
            case Direction.LEFT:
                index--;
                if (index < 0)
                {
                    index = colorPalettes.Count - 1;
                }
                break;
            case Direction.RIGHT:
                index = (index + 1) % colorPalettes.Count;
                break;
        }

        if (usedMaterials[index])
        {
            // Taken indexes are skipped by recursing in the same direction.
            index = FindNextAvailable(index, dir);
        }

        return index;
    }
}
