using System.Collections.Generic;
using Photon.Realtime;

/// <summary>
/// The Photon cloud regions the game offers, with their Photon codes and the localization keys of
/// their names, and the region folded into room codes and host names so a joining player can find
/// the region from either.
/// </summary>
public static class BoltRegions
{
    /// <summary>
    /// In the order of the network_regionselect_* localization keys.
    /// </summary>
    public enum BoltRegion
    {
        ASIA,
        AUSTRALIA,
        CANADA,
        CHINESEMAINLAND,
        EUROPE,
        INDIA,
        JAPAN,
        RUSSIA,
        RUSSIAEAST,
        SOUTHAMERICA,
        SOUTHKOREA,
        USAEAST,
        USAWEST
    }

    /// <summary>
    /// Photon region codes, indexed by BoltRegion.
    /// </summary>
    private static readonly string[] regionCodes = { "asia", "au", "cae", "cn", "eu", "in", "jp", "ru", "rue", "sa", "kr", "us", "usw" };

    /// <summary>
    /// Names of the regions in the options menu, indexed by BoltRegion.
    /// </summary>
    public static List<LocalizationKey> RegionLocalizationKeys = new List<LocalizationKey>
    {
        LocalizationKey.network_regionselect_asia,
        LocalizationKey.network_regionselect_australia,
        LocalizationKey.network_regionselect_canada,
        LocalizationKey.network_regionselect_chinesemainland,
        LocalizationKey.network_regionselect_europe,
        LocalizationKey.network_regionselect_india,
        LocalizationKey.network_regionselect_japan,
        LocalizationKey.network_regionselect_russia,
        LocalizationKey.network_regionselect_russiaeast,
        LocalizationKey.network_regionselect_southameraica,
        LocalizationKey.network_regionselect_soutkorea,
        LocalizationKey.network_regionselect_usaeast,
        LocalizationKey.network_regionselect_usawest
    };

    /// <summary>
    /// Room codes have six digits, 100000 to 999999. Each region owns every code whose distance from
    /// 100000 leaves its number as the remainder by the region count.
    /// </summary>
    private const int firstRoomCode = 100000;
    private static readonly int codesPerRegion = (1000000 - firstRoomCode) / regionCodes.Length;

    /// <summary>
    /// Length of Guid.ToString(), which follows the region's number in a host name.
    /// </summary>
    private const int guidLength = 36;

    public static string GetRegionCode(BoltRegion region)
    {
        return regionCodes[(int)region];
    }

    /// <summary>
    /// Unknown codes give EUROPE, the region InitBolt starts with.
    /// </summary>
    public static BoltRegion ConvertFromPhotonRegion(Region region)
    {
        int index = System.Array.IndexOf(regionCodes, region.Code);
        return index < 0 ? BoltRegion.EUROPE : (BoltRegion)index;
    }

    public static int GetRegionCodeAsNumber(BoltRegion region)
    {
        return (int)region;
    }

    /// <summary>
    /// Turns a room number (10000 to 99998) into the six-digit room code of that region. Room
    /// numbers past the codes a region owns wrap around.
    /// </summary>
    public static int AddRegionIDToNumber(int number, BoltRegion region)
    {
        return firstRoomCode + number % codesPerRegion * regionCodes.Length + GetRegionCodeAsNumber(region);
    }

    /// <summary>
    /// Reads the region from a six-digit room code made by AddRegionIDToNumber, or from a host name:
    /// GetRegionCodeAsNumber followed by a Guid.
    /// </summary>
    public static BoltRegion GetRegionFromID(string id)
    {
        if (id.Length > guidLength)
        {
            return (BoltRegion)int.Parse(id.Substring(0, id.Length - guidLength));
        }

        // A typed code below 100000 (a leading zero) still names a region.
        return (BoltRegion)(((int.Parse(id) - firstRoomCode) % regionCodes.Length + regionCodes.Length) % regionCodes.Length);
    }

    public static LocalizationKey GetLocalizationKeyFromRegion(BoltRegion region)
    {
        return RegionLocalizationKeys[(int)region];
    }

    public static BoltRegion GetRegionFromLocalizationKey(LocalizationKey key)
    {
        return (BoltRegion)RegionLocalizationKeys.IndexOf(key);
    }
}
