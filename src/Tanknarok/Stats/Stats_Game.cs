/*
 * Keeps lifetime game statistics in static fields. Initialize loads the counters from PlayerPrefs,
 * stores the score list and maximum score, and subscribes to LevelManager's theme, round and match
 * events. Terminate writes the counters back and unsubscribes. Round and match ends split into
 * local and online paths, which bump counters and raise OnRoundEnded or OnMatchEnded with the game
 * type and winner. Perfect matches and having played every theme raise their own events.
 * Initialize must run before any LevelManager event arrives, because the handlers read scoreList
 * and maxScore.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tanknarok.Stats
{
    public class Stats_Game
    {
        #region TOTAL MATCHES PLAYED
        /// <summary>
        /// Lifetime counters restored in Initialize and saved in Terminate; the zero defaults only
        /// hold until Initialize runs.
        /// </summary>
        public static int matchesPlayed = 0;
        public static int roundsPlayed = 0;
        public static int localMatchesPlayed = 0;
        public static int onlineMatchesPlayed = 0;
        public static int onlineMatchesWon = 0;
        public static int onlineMatchesLost = 0;
        public static int perfectMatches = 0;
        #endregion

        #region PLAYED THEMES
        /// <summary>
        /// Not saved, so it starts empty each launch, while allThemesPlayed is the persisted flag.
        /// </summary>
        public static List<Theme> themesPlayed = new List<Theme>();
        public static bool allThemesPlayed = false;
        #endregion

        /// <summary>
        /// Set by Initialize; the round, match and perfect-game checks read them.
        /// </summary>
        static ScoreList scoreList;
        static IntVariable maxScore;

        public enum GameType { LOCAL, ONLINE }
        public static System.Action OnFirstLaunch;
        public static System.Action<GameType, Players> OnMatchEnded;
        public static System.Action<GameType, Players> OnRoundEnded;
        public static System.Action OnPerfectMatch;
        public static System.Action OnPlayedAllThemes;

        public static void Initialize(ScoreList listOfScores, IntVariable maximumScore)
        {
            matchesPlayed = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.matchesPlayedKey, 0);
            roundsPlayed = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.roundsPlayedKey, 0);
            localMatchesPlayed = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.localMatchesPlayed, 0);
            onlineMatchesPlayed = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.onlineMatchesPlayed, 0);
            onlineMatchesWon = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.onlineMatchesWon, 0);
            onlineMatchesLost = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.onlineMatchesLost, 0);
            perfectMatches = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.perfectMatches, 0);
            // Stored as an int: 1 means true, any other value false.
            allThemesPlayed = PlayerPrefsUtils.GetInt(PlayerPrefsKeys.allThemesPlayed, 0) == 1 ? true : false;

            maxScore = maximumScore;
            scoreList = listOfScores;

            // Each Initialize adds another subscription, so pair it with one Terminate before
            // calling it again, or every handler runs twice.
            LevelManager.OnThemeChanged += OnThemeChanged;
            LevelManager.OnMatchOver += OnMatchOver;
            LevelManager.OnRoundOver += OnRoundOver;
        }

        public static void Terminate()
        {
            // Counters only reach PlayerPrefs here, so values gathered since Initialize are lost
            // if Terminate is never called.
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.matchesPlayedKey, matchesPlayed);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.roundsPlayedKey, roundsPlayed);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.localMatchesPlayed, localMatchesPlayed);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.onlineMatchesPlayed, onlineMatchesPlayed);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.onlineMatchesWon, onlineMatchesWon);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.onlineMatchesLost, onlineMatchesLost);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.perfectMatches, perfectMatches);
            PlayerPrefsUtils.SetInt(PlayerPrefsKeys.allThemesPlayed, allThemesPlayed == true ? 1 : 0);

            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("<color=red>DESTROY STATS_GAME</color>");

            LevelManager.OnThemeChanged -= OnThemeChanged;
            LevelManager.OnMatchOver -= OnMatchOver;
            LevelManager.OnRoundOver -= OnRoundOver;
        }

        static void OnRoundOver()
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("<color=red> OnRoundOver </color>");
            // The score list must already hold the finished round when this event fires.
            Players winningPlayer = scoreList.GetLastRoundsWinner();
            roundsPlayed++;
            // Round type depends only on IsSinglePlayer, while OnMatchOver also requires Bolt to
            // be running for the local path.
            if (BoltNetwork.IsSinglePlayer)
            {
                HandleLocalRoundOver(winningPlayer);
            }
            else
            {
                HandleOnlineRoundOver(winningPlayer);
            }
        }

        private static void HandleLocalRoundOver(Players winningPlayer)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("HandleLocalRoundOver");  
            OnRoundEnded?.Invoke(GameType.LOCAL, winningPlayer);
        }

        private static void HandleOnlineRoundOver(Players winningPlayer)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("HandleOnlineRoundOver");  
            OnRoundEnded?.Invoke(GameType.ONLINE, winningPlayer);
        }

        static void OnMatchOver()
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("<color=red> OnMatchOver </color>");
            // The match's last round ends here too.
            OnRoundOver();
            // The winner of the last round is taken as the match winner.
            Players winningPlayer = scoreList.GetLastRoundsWinner();
            IncreaseMatchesPlayed();

            // A match counts as local only when Bolt is running in single-player mode; otherwise,
            // including when Bolt is not running, it takes the online path.
            if (BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer)
            {
                HandleEndedLocalGame(winningPlayer);
            }
            else
            {
                HandleEndedOnlineGame(winningPlayer);
            }
        }

        static void CheckForPerfectGame()
        {
            // Perfect when the score difference equals the maximum score: with a maximum of 5, a
            // difference of 5 counts and a difference of 4 does not.
            if (scoreList.GetScoreDifference() == maxScore.Variable)
            {
                if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("<color=yellow>PERFECT GAME!!</color>");
                IncreasePerfectMatches();
                OnPerfectMatch?.Invoke();
            }
        }

        static void HandleEndedLocalGame(Players winningPlayer)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("HAndleEndedLocalGame");
            IncreaseLocalMatchesPlayed();
            // In local games a perfect match counts whichever player wins.
            CheckForPerfectGame();
            OnMatchEnded?.Invoke(GameType.LOCAL, winningPlayer);
        }

        private static void HandleEndedOnlineGame(Players winningPlayer)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("HandleEndedOnlineGame");
            IncreaseOnlineMatchesPlayed();

            // Only a win by the local player or its NPC counts as won, and only such a win can
            // count as perfect.
            if (TankPropertiesList.IsPlayerOrNpcLocalTank(winningPlayer))
            {
                IncreaseOnlineMatchesWon();
                CheckForPerfectGame();
            }
            // Runs on wins and losses alike, recomputing the loss count rather than incrementing
            // it.
            UpdateOnlineMatchesLost();
            OnMatchEnded?.Invoke(GameType.ONLINE, winningPlayer);
        }

        static void OnThemeChanged(Theme theme)
        {
            if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("<color=pink>OnThemeChanged</color>");
            UpdateThemesPlayed(theme);
            CheckIfAllThemesHasBeenPlayed();
        }

        private static void UpdateThemesPlayed(Theme theme)
        {
            // Contains keeps out duplicates, so Count equals the number of distinct themes played.
            if (themesPlayed.Contains(theme) == false)
            {
                themesPlayed.Add(theme);
            }
        }

        private static void CheckIfAllThemesHasBeenPlayed()
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("<color=pink>Checking if all themes has been played</color> " + themesPlayed.Count +"/"+ System.Enum.GetValues(typeof(Theme)).Length);
            // Once set, whether this session or loaded from PlayerPrefs, the flag skips the check,
            // so OnPlayedAllThemes is not raised again.
            if (allThemesPlayed == true) return;

            // Every theme counts as played when the distinct count equals the number of Theme enum
            // values, for example 4 of 4.
            if (themesPlayed.Count == System.Enum.GetValues(typeof(Theme)).Length)
            {
                if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.STATS)) Debug.Log("<color=yellow>ALL THEMES HAVE BEEN PLAYED!!</color>");
                allThemesPlayed = true;
                OnPlayedAllThemes?.Invoke();
            }
        }

        #region MATCHES COUNTER
        static void IncreaseMatchesPlayed() { matchesPlayed++; }

        static void IncreasePerfectMatches() { perfectMatches++; }

        static void IncreaseOnlineMatchesWon() { onlineMatchesWon++; }

        static void IncreaseOnlineMatchesPlayed() { onlineMatchesPlayed++; }

        /// <summary>
        /// Derived, not counted: 10 played and 4 won gives 6 lost, overwriting the value loaded in
        /// Initialize.
        /// </summary>
        static void UpdateOnlineMatchesLost() { onlineMatchesLost = onlineMatchesPlayed - onlineMatchesWon; }

        static void IncreaseLocalMatchesPlayed() { localMatchesPlayed++; }
        #endregion
    }
}
