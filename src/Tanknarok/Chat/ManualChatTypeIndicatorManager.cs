/*
 * Shows typing indicators over the tanks of remote players. Awake creates one indicator for each
 * player from PLAYER1 to PLAYER4, and tank add and remove events attach indicators to tanks or
 * clean them up. When the local ManualChat starts or stops typing, a reliable ordered Bolt event
 * goes to the other peers. OnEvent toggles the sender's indicator and maintains playersTyping, and
 * Update moves those indicators every frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tanknarok.Chat
{
    public class ManualChatTypeIndicatorManager : Bolt.GlobalEventListener
    {
        private Dictionary<Players, TypingIndicator> playerIndicators = new Dictionary<Players, TypingIndicator>();

        [SerializeField]
        private TypingIndicator typingIndicatorPrefab;

        [SerializeField]
        private TankPropertiesList tankList;

        private List<Players> playersTyping = new List<Players>();

        [SerializeField]
        private ManualChat chatManager;
        private Camera mainCamera;

        /// <summary>
        /// A scratch field reused as the out target of every lookup; it carries no meaning between
        /// calls.
        /// </summary>
        private TypingIndicator tempIndicator;

        public override bool PersistBetweenStartupAndShutdown()
        {
            return true;
        }

        private void Awake()
        {
            // Steps through the enum with ++, so PLAYER1 through PLAYER4 must be consecutive
            // values.
            for (var p = Players.PLAYER1; p <= Players.PLAYER4; ++p)
            {
                tempIndicator = Instantiate(typingIndicatorPrefab, this.transform);
                tempIndicator.Initialize();
                playerIndicators.Add(p, tempIndicator);
            }
        }

        void Start()
        {
            tankList.OnTankAdded += OnTankAdded;
            tankList.OnTankRemoved += OnTankRemoved;

            ManualChat.OnStartTyping += OnStartTyping;
            ManualChat.OnEndTyping += OnEndTyping;
        }

        private void OnDestroy()
        {
            tankList.OnTankAdded -= OnTankAdded;
            tankList.OnTankRemoved -= OnTankRemoved;

            ManualChat.OnStartTyping -= OnStartTyping;
            ManualChat.OnEndTyping -= OnEndTyping;
        }       

        private void OnTankAdded(TankPropertiesContent tank)
        {
            if(playerIndicators.TryGetValue(tank.Player, out tempIndicator))
            {
                tempIndicator.SetFollowTransform(tank.Tank.transform);
            }
            
        }

        private void OnTankRemoved(TankPropertiesContent tank)
        {
            if (playerIndicators.TryGetValue(tank.Player, out tempIndicator))
            {
                tempIndicator.Clean();
            }
        }

        private void OnEndTyping()
        {
            SendTypingToggleEvent(false);
        }

        private void OnStartTyping()
        {
            SendTypingToggleEvent(true);
        }

        private void SendTypingToggleEvent(bool toggle)
        {
            // Nothing is sent offline or in single player.
            if(BoltNetwork.IsRunning && !BoltNetwork.IsSinglePlayer)
            {
                ManualChatTypingToggle chatTypingEvent = ManualChatTypingToggle.Create(Bolt.GlobalTargets.Others,
                    Bolt.ReliabilityModes.ReliableOrdered);

                // Only the first local player is reported as typing.
                chatTypingEvent.Player = (int)tankList.LocalPlayers[0];
                chatTypingEvent.Toggle = toggle;

                chatTypingEvent.Send();
            }
        }

        public override void OnEvent(ManualChatTypingToggle evnt)
        {
            var player = (Players)evnt.Player;

            if (playerIndicators.TryGetValue((Players)evnt.Player, out tempIndicator))
            {
                tempIndicator.Toggle(evnt.Toggle);

                // Keeps the list free of duplicates, so each indicator moves at most once per
                // frame.
                if (evnt.Toggle && !playersTyping.Contains(player))
                {
                    playersTyping.Add(player);
                }
                else if(!evnt.Toggle && playersTyping.Contains(player))
                {
                    playersTyping.Remove((Players)evnt.Player);
                }
            }
        }

        private void Update()
        {
            foreach (var playerId in playersTyping)
            {
                if (playerIndicators.TryGetValue(playerId, out tempIndicator))
                {
                    tempIndicator.Move();
                }
            }
        }
    }
}
