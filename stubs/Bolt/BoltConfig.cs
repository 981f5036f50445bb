// Stand-in for Bolt: the runtime settings asset and the start config copied from it, keeping the values set.
using UnityEngine;

public class BoltConfig
{
    public bool useNetworkSimulation;
    public float simulatedPingMean;
    public float simulatedLoss;
}

public class BoltRuntimeSettings
{
    private static BoltRuntimeSettings settings;

    static BoltRuntimeSettings()
    {
        EngineLoop.Resetting += () => settings = null;
    }

    public static BoltRuntimeSettings instance
    {
        get
        {
            if (settings == null)
            {
                // Creates a plain object whose fields keep their defaults, unlike Bolt, which
                // loads its runtime settings asset from Resources.
                settings = new BoltRuntimeSettings();
            }
            return settings;
        }
    }

    public string photonAppId = "";
    public bool photonUsePunch;
    public int RoomUpdateRate;
    public int RoomCreateTimeout;
    public int RoomJoinTimeout;
    public bool overrideTimeScale;
    private readonly BoltConfig config = new BoltConfig();

    public BoltConfig GetConfigCopy()
    {
        return new BoltConfig
        {
            useNetworkSimulation = config.useNetworkSimulation,
            simulatedPingMean = config.simulatedPingMean,
            simulatedLoss = config.simulatedLoss
        };
    }
}
