/*
 * Relays emoji selections over Bolt. Local selections from EmoManager.OnEmoSelected go to the
 * other peers as reliable ordered EmoChatEvents. Received events are replayed through
 * ExternalSelection, which does not raise OnEmoSelected, so they are not sent back out.
 */
using UnityEngine;

namespace Tanknarok.Chat
{
    [RequireComponent(typeof(EmoManager))]
    public class Network_EmoManager : Bolt.GlobalEventListener
    {
        private EmoManager emoManager;

        public override bool PersistBetweenStartupAndShutdown()
        {
            return true;
        }

        private void Start()
        {
            emoManager = GetComponent<EmoManager>();
            emoManager.OnEmoSelected += SendEmoChatEvent;
        }

        private void OnDestroy()
        {
            emoManager.OnEmoSelected -= SendEmoChatEvent;
        }

        private void SendEmoChatEvent(Players player, int index)
        {
            EmoChatEvent quickChatEvent = EmoChatEvent.Create(Bolt.GlobalTargets.Others, Bolt.ReliabilityModes.ReliableOrdered);
            quickChatEvent.ChatOptionIndex = index;
            quickChatEvent.PlayerID = (int)player;

            quickChatEvent.Send();
        }

        public override void OnEvent(EmoChatEvent evnt)
        {
            // The receiving EmoManager must already have an EmojiPlayer for this player, or its
            // dictionary lookup throws.
            emoManager.ExternalSelection((Players) evnt.PlayerID, evnt.ChatOptionIndex);
        }
    }
}
