using UnityEngine;

public class Debug_FeatureSelect : MonoBehaviour
{
    public enum Feature
    {
        BOTS,
        CUSTOM_CONSOLE,
        DEBUG_CAMERA,
        DEBUG_MENU,
        HOSTMIGRATION_INFO,
        LEVEL_SELECTION,
        NETWORK_STATS,
        PROFILER_SAMPLES,
        RESET_INPUT_MAP,
        WEAPON_SELECTION,
    }
    /// <summary>
    /// Global mode for debug features: ALL turns every feature on, NONE turns every one off, and
    /// INDIVIDUAL defers to the per-feature flags below.
    /// </summary>
    public enum FeatureLevel
    {
        ALL,
        INDIVIDUAL,
        NONE,
    }

    /// <summary>
    /// Starts at NONE, so FeatureEnabled returns false for every feature until this is changed.
    /// </summary>
    public static FeatureLevel featureLevel = FeatureLevel.NONE;
    public static bool singlePlayer = true;

    /// <summary>
    /// True for ALL or INDIVIDUAL; under INDIVIDUAL it is true even when every per-feature flag is
    /// false.
    /// </summary>
    public static bool DebugFeaturesEnabled
    {
        get
        {
            return featureLevel == FeatureLevel.ALL || featureLevel == FeatureLevel.INDIVIDUAL;
        }
    }

    public static bool FeatureEnabled(Feature feature)
    {
        if (featureLevel == FeatureLevel.ALL)
        {
            return true;
        }
        else if (featureLevel == FeatureLevel.NONE)
        {
            return false;
        }
        // Reached only under INDIVIDUAL, where each feature maps to its own flag; for example
        // NETWORK_STATS returns networkStats, true by default, while PROFILER_SAMPLES returns
        // enableProfilerSamples, false by default.
        switch (feature)
        {
            case Feature.BOTS:
                return bots;

            case Feature.CUSTOM_CONSOLE:
                return customConsole;

            case Feature.DEBUG_CAMERA:
                return debugCamera;

            case Feature.DEBUG_MENU:
                return debugMenu;

            case Feature.HOSTMIGRATION_INFO:
                return debugHostMigrationInfo;

            case Feature.LEVEL_SELECTION:
                return levelSelection;

            case Feature.NETWORK_STATS:
                return networkStats;

            case Feature.PROFILER_SAMPLES:
                return enableProfilerSamples;

            case Feature.RESET_INPUT_MAP:
                return resetInputMap;

            case Feature.WEAPON_SELECTION:
                return weaponSelection;
        }
        // Covers a Feature value that matches no case, such as an integer cast to the enum.
        return false;
    }

    /// <summary>
    /// Only bots is public and can be set from outside; the private flags keep the values set here.
    /// </summary>
    public static bool bots = true;
    private static bool customConsole = true;
    private static bool debugCamera = true;
    private static bool debugHostMigrationInfo = false;
    private static bool debugMenu = true;
    private static bool enableProfilerSamples = false;
    private static bool levelSelection = true;
    private static bool networkStats = true;
    private static bool resetInputMap = true;
    private static bool weaponSelection = true;
}
