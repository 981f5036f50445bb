/// <summary>
/// PlayerPrefs keys of the lifetime stats. They share one key space with the achievement names,
/// interactable collider types and weapon keys, hence the "stats_" prefix.
/// </summary>
public static class PlayerPrefsKeys
{
    public const string matchesPlayedKey = "stats_matches_played";
    public const string roundsPlayedKey = "stats_rounds_played";
    public const string localMatchesPlayed = "stats_local_matches_played";
    public const string onlineMatchesPlayed = "stats_online_matches_played";
    public const string onlineMatchesWon = "stats_online_matches_won";
    public const string onlineMatchesLost = "stats_online_matches_lost";
    public const string perfectMatches = "stats_perfect_matches";
    public const string allThemesPlayed = "stats_all_themes_played";
    public const string honkKey = "stats_honks";
    public const string numberOfShotsFired = "stats_shots_fired";
    public const string numberOfBarrelShotsFired = "stats_barrel_shots_fired";
    public const string numberOfAddonShotsFired = "stats_addon_shots_fired";
    public const string numberOfShotsHit = "stats_shots_hit";
    public const string numberOfShotsMissed = "stats_shots_missed";
    public const string damageDealt = "stats_damage_dealt";
    public const string numberOfKills = "stats_kills";
}
