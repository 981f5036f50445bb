using UnityEngine;

/// <summary>
/// Ints kept in PlayerPrefs. Each set is saved at once, so values outlive the session.
/// </summary>
public static class PlayerPrefsUtils
{
    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}
