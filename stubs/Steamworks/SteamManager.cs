// Stand-in for Steamworks.NET's SteamManager: Steam counts as initialized.
public static class SteamManager
{
    public static bool Initialized => true;
}
