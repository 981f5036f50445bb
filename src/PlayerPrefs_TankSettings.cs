using UnityEngine;

/// <summary>
/// The local player's tank colour key, kept in PlayerPrefs between sessions.
/// </summary>
public static class PlayerPrefs_TankSettings
{
    private const string tankColorKey = "tank_color";

    public static void StoreTankColor(string colorKey)
    {
        PlayerPrefs.SetString(tankColorKey, colorKey);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// ColorMenu.undefinedColorKey when no colour has been stored.
    /// </summary>
    public static string GetStoredTankColor()
    {
        return PlayerPrefs.GetString(tankColorKey, ColorMenu.undefinedColorKey);
    }
}
