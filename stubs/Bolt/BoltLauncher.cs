// Stand-in for Bolt: starts single player, server or client mode (callbacks follow in a later frame) and shuts down.
using UdpKit;

public static class BoltLauncher
{
    public static void StartSinglePlayer()
    {
        BoltNetwork.Start(BoltNetworkModes.Host, true);
    }

    public static void StartServer(BoltConfig config)
    {
        BoltNetwork.Start(BoltNetworkModes.Host, false);
    }

    public static void StartClient(BoltConfig config)
    {
        BoltNetwork.Start(BoltNetworkModes.Client, false);
    }

    public static void Shutdown()
    {
        BoltNetwork.Shutdown();
    }

    /// <summary>No platform reaches a server here.</summary>
    public static void SetUdpPlatform(UdpPlatform platform)
    {
    }
}
