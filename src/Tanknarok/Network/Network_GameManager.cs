/*
 * Drives a client's GameManager from host events. Score updates, level and lobby loads, countdown
 * start and all-ready each force the matching game loop state or call on the client. The host
 * ignores these events, since its own GameManager is the one that raised those transitions.
 */
using Bolt;
using UdpKit;
using UnityEngine;

namespace Tanknarok.Network
{
    [RequireComponent(typeof(GameManager))]
    public class Network_GameManager : GlobalEventListener
    {
        private GameManager gameManager;

        public GameManager GetGameManager => gameManager;

        private void Awake()
        {
            gameManager = GetComponent<GameManager>();
        }

        public override bool PersistBetweenStartupAndShutdown()
        {
            return true;
        }

        public void Initialize(GameManager.InitializationLevel level)
        {
            gameManager.ReInitialize(level);
        }

        public override void OnEvent(UpdateScoreEvent evnt)
        {
            if (BoltNetwork.IsClient)
            {
                gameManager.ForceGameLoopState(GameLoopState.ENDING_ROUND);
            }
        }

        public override void OnEvent(LoadLevelEvent evnt)
        {
            if (BoltNetwork.IsClient)
            {
                gameManager.ForceGameLoopState(GameLoopState.LOADING_NEXT);
            }
        }

        public override void OnEvent(LoadLobbyEvent evnt)
        {
            if (BoltNetwork.IsClient)
            {
                gameManager.ForceGameLoopState(GameLoopState.LOADING_NEXT);
            }
        }

        public override void OnEvent(StartCountdownEvent evnt)
        {
            if (BoltNetwork.IsClient)
            {
                GameManager.numberOfPlayers = evnt.NumberOfPlayers;
                gameManager.ForceGameLoopState(GameLoopState.COUNTING_DOWN);

                // Half of the connection's ping serves as the one-way delay since the host sent
                // the event, and that delay is taken out of the waits that follow.
                float ping = BoltNetwork.Server.PingNetwork / 2f;

                // The delay comes off the pre-teleport wait first. pingDelay is above zero only
                // when ping exceeds teleportDelay, and only that remainder is carried on to the
                // countdown delay and then to the countdown length. Example: a ping of 0.2 gives
                // 0.1; with timeBeforeTeleporting 1.0, teleportDelay is 0.9 and pingDelay is 0, so
                // countDownDelay and countdownDuration keep their GameManager values.
                float teleportDelay = GameManager.timeBeforeTeleporting - ping;
                float pingDelay = Mathf.Max(ping - teleportDelay, 0);

                float countDownDelay = GameManager.timeBeforeCountdown - pingDelay;
                pingDelay = Mathf.Max(pingDelay - countDownDelay, 0);

                float countdownDuration = GameManager.countdownDuration - pingDelay;

                StartCoroutine(gameManager.StartCountdown(countdownDuration, teleportDelay, countDownDelay));
            }
        }

        public override void OnEvent(AllReadyEvent evnt)
        {
            if (BoltNetwork.IsClient)
            {
                gameManager.OnAllPlayersReady();
            }
        }
    }

}
