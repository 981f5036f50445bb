using UnityEngine;


public class AchievementsAndStatsStrings : MonoBehaviour
{
    /// <summary> The available statistics </summary>
    public enum Stats
    {
        /// <summary> Number of rounds played </summary>
        rounds_played = 0,
        /// <summary> Amount of online matches won </summary>
        online_matches_won = 1,
        /// <summary> Number of rounds played in local mode </summary>
        local_matches_played = 2,
        /// <summary> Number of times honked </summary>
        honks = 3,
        /// <summary> Total amount of kills </summary>
        kills = 4,
        /// <summary> Kills with krokogator </summary>
        kills_krokogator = 5,
        /// <summary> Kills with boomstick </summary>
        kills_boomstick = 6,
        /// <summary> Kills with laser </summary>
        kills_lasergun = 7,
        /// <summary> Kills with minigun </summary>
        kills_minigun = 8,
        /// <summary> Amount of drones stunned </summary>
        drones_stunned = 9,
        /// <summary> Bouncer bounce collisions with walls </summary>
        bumper_bounces = 10,
        /// <summary> Coin urns broken </summary>
        coin_urnes_broken = 11
    }
    /// <summary> The achievements </summary>
    public enum Achievements
    {
        participationaward,
        partyhost        , //= 1,
        economical       , // 2,
        boing            , // 3,
        coincollector    , // 4,
        frostymurder     , // 5,
        ohpoop           , // 6,
        tankinator       , // 7,
        sniper           , // 8,
        flawless         , // 9,
        gotyouinmysight  , // 10,
        dedicatedhonker  , // 11,
        keepitmovin      , // 12,
        tanktastic       , // 13,
        tankredible      , // 14,
        tanktastrophy    , // 15,
        tankpocalypse    , // 16,
        krokogatordundee , // 17,
        thisismyboomstick, // 18,
        timetomowthelawn , // 19,
        notastormtrooper , // 20,
        definitelynotastormtrooper, // 21,
        tankstermination , // 22,
        weaponspecialist , // 23,
        takingyouwithme  , // 24,
        sweetrevenge     , // 25,
        waitwhat         , // 26,
        ihavefriends     , // 27,
        explorer         , // 28,
        stopfollowingme  , // 29,
        healthy          , // 30,
        winnerwinnertankdinner, // 31,
        perfection       , // 32,
        myrighttriggeraintworkin, // 33
        whoneedsthoseanyway, // 34
        tanknaroker // 35
    }

}
