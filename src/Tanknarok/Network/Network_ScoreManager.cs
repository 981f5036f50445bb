/*
 * Keeps client scores in step with the host. The host resets its scores at Bolt start. Each time
 * ScoreManager sets a new score, the host sends the other peers the winning player, all four
 * scores and whether the maximum was reached. Receivers apply those scores and save the final
 * score once the maximum is hit. InitializeScoreEvent carries a full score set, either to one
 * connection or to everyone, and receivers make it their reset target and reset to it.
 */
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UnityEngine;

namespace Tanknarok.Network
{
    [RequireComponent(typeof(ScoreManager))]
    public class Network_ScoreManager : GlobalEventListener
    {
        ScoreManager scoreManager;

        void Start()
        {
            scoreManager = GetComponent<ScoreManager>();
        }

        public override bool PersistBetweenStartupAndShutdown()
        {
            return true;
        }

        public override void BoltStartDone()
        {
            if (BoltNetwork.IsServer)
            {
                scoreManager.ResetScores();
                scoreManager.OnNewScoreSet += OnScoreUpdated;
            }
        }

        public override void BoltShutdownBegin(AddCallback registerDoneCallback)
        {
            if (BoltNetwork.IsServer)
            {
                scoreManager.OnNewScoreSet -= OnScoreUpdated;
            }
        }

        /// <summary>
        /// Sends the host's current four scores, in slot order PLAYER1 to PLAYER4, to a single
        /// connection.
        /// </summary>
        public void UpdateAllScores(BoltConnection connection) 
        {
            ScoreList scoreList = scoreManager.GetScores();

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            {
                Debug.Log("<color=pink>********Send Update score event on initialize</color>");
            }

            InitializeScoreEvent evnt = InitializeScoreEvent.Create(connection, ReliabilityModes.ReliableOrdered);
            evnt.P1 = scoreList.GetPlayerScore(Players.PLAYER1);
            evnt.P2 = scoreList.GetPlayerScore(Players.PLAYER2);
            evnt.P3 = scoreList.GetPlayerScore(Players.PLAYER3);
            evnt.P4 = scoreList.GetPlayerScore(Players.PLAYER4);
            evnt.Send();
        }

        /// <summary>
        /// Expects at least four entries, with indexes 0 to 3 mapping to P1 to P4. A shorter list
        /// throws ArgumentOutOfRangeException before anything is sent.
        /// </summary>
        public void UpdateAllScores(List<int> scores)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            {
                Debug.Log("<color=pink>********Send Update score event on initialize</color>");
            }

            InitializeScoreEvent initEvnt = InitializeScoreEvent.Create(GlobalTargets.Everyone, ReliabilityModes.ReliableOrdered);
            initEvnt.P1 = scores[0];
            initEvnt.P2 = scores[1];
            initEvnt.P3 = scores[2];
            initEvnt.P4 = scores[3];
            initEvnt.Send();
        }

        void OnScoreUpdated(Players winningPlayer)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            {
                Debug.Log("<color=red> Network_ScoreManager.OnScoreUpdated</color>");
            }

            // Others leaves out the host, which already holds these scores.
            UpdateScoreEvent evnt = UpdateScoreEvent.Create(GlobalTargets.Others, ReliabilityModes.ReliableOrdered);
            evnt.WinningPlayer = (int)winningPlayer;
            ScoreList scoreList = scoreManager.GetScores();
            evnt.P1 = scoreList.GetPlayerScore(0);
            evnt.P2 = scoreList.GetPlayerScore(1);
            evnt.P3 = scoreList.GetPlayerScore(2);
            evnt.P4 = scoreList.GetPlayerScore(3);

            evnt.MaxScoreReached = scoreManager.MaxScoreReached;
            evnt.Send();
        }

        /// <summary>
        /// Network_GameManager also receives this event and moves clients to ENDING_ROUND.
        /// </summary>
        public override void OnEvent(UpdateScoreEvent evnt)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            {
                Debug.Log("<color=red> ******* RECIEVE UPDATE SCORE EVENT </color>");
            }

            // Receivers take all four scores from the host, together with the round winner,
            // instead of working them out locally.
            int[] scores = { evnt.P1, evnt.P2, evnt.P3, evnt.P4 };
            scoreManager.IncreasePlayerScores((Players)evnt.WinningPlayer, scores);

            if (evnt.MaxScoreReached)
            {
                scoreManager.SaveFinalScore();
            }
        }

        public override void OnEvent(InitializeScoreEvent evnt)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            {
                Debug.Log("Initialize all scores");
            }

            int[] scores = { evnt.P1, evnt.P2, evnt.P3, evnt.P4 };
            // The received scores become the reset target, and then ResetScores runs; the host
            // calls the same ResetScores at Bolt start.
            scoreManager.ScoreToResetTo = scores.ToList();
            scoreManager.ResetScores();
        }
    }
}
