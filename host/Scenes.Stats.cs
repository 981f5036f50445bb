using Tanknarok.Analytics;
using Tanknarok.Progression;
using UnityEngine;

/// <summary>
/// The main scene's Steam, stats, achievements, analytics and progression objects. Steam listens
/// first, then the achievements, then the stats that raise them.
/// </summary>
public static partial class Scenes
{
    private static void BuildStatsAndSteam(Transform ui)
    {
        GameObject steam = Obj("Steam");
        Add<Steam_Stats>(steam);
        Add<Steam_Achievements>(steam);
        Add<Steam_MySteamInfo>(steam);
        Add<Steam_RichPresenceHandler>(steam);
        Add<Steam_GameOverlayHandler>(steam);
        Add<Steam_GameInviteHandler>(steam);

        GameObject stats = Obj("Stats And Achievements");
        Add<Tanknarok_Achievements>(stats);
        Add<StatsAndAchievementInitializer>(stats, "scoreList", Scores, "maxScore", MaxScore, "maxHealth", maxHealth, "tankList", TankList);

        GameObject analytics = Obj("Analytics");
        Add<Analytics_Manager>(analytics, "scoreList", Scores);
        Add<Analytics_NetworkConnection>(analytics);
        Add<ExperienceUI>(analytics, "experienceManager", Add<ExperienceManager>(analytics), "experienceText", Text("Experience Text", ui));

        Activate(steam, stats, analytics);
    }
}
