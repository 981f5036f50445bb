/// <summary>
/// Collects shared folder path strings for color palettes, theme sound sets, menu icons, weapon
/// powerup elements and installations, localization data, object pools and streaming assets; the
/// fields are static and writable.
/// </summary>
public class AssetPathsUtil
{

    public static string colorPallettes = "Materials/PlayerColors/BaseColors/USED/";
    public static string themeSoundSets = "ScriptableObjects/Audio/Theme Sounds/";
    public static string iconPath = "ScriptableObjects/RadialMenu/ElementContent/";

    public static string powerupElements = "ScriptableObjects/Weapons/PowerupElements";
    public static string weaponInstallations = "ScriptableObjects/Weapons/Installations";
    public static string languageSelecterData = "ScriptableObjects/Localization/";
    public static string objectPools = "ScriptableObjects/ObjectPools/USED";
    public static string streamingAssets = "StreamingAssets/";
}
