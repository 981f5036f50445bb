/*
 * Relays quick-chat selections over Bolt as an index: local ones raised by QuickChat are sent to
 * other peers as QuickChatEvent, and received events are replayed through QuickChat.Chat with
 * networkEvent true, which the send handler skips so nothing is echoed back.
 */
using Bolt;
using UnityEngine;

namespace Tanknarok.Chat
{
    [RequireComponent(typeof(QuickChat))]
    public class Network_QuickChat : GlobalEventListener
    {
        private QuickChat quickChat;


        public override bool PersistBetweenStartupAndShutdown() => true;


        private void Start()
        {
            quickChat = GetComponent<QuickChat>();
            quickChat.OnNewMessage += SendQuickChatEvent;
        }

        public override void OnEvent(QuickChatEvent evnt)
        {
            const int optionCount = (int) QuickChat.QuickChatOption.NONE;
            // NONE's value 4 is the option count, so valid indices are 0 to 15, matching
            // lastOption * 4 + newOption and the sixteen messages; any other index is dropped.
            if (evnt.ChatOptionIndex < 0 || evnt.ChatOptionIndex >= optionCount * optionCount)
                return;

            quickChat.Chat((Players) evnt.PlayerID, evnt.ChatOptionIndex, true);
        }

        private void SendQuickChatEvent(Players player, int chatOptionIndex, bool networkEvent)
        {
            if (networkEvent)
                return;

            var evnt = QuickChatEvent.Create(GlobalTargets.Others);
            evnt.PlayerID = (int) player;
            evnt.ChatOptionIndex = chatOptionIndex;
            evnt.Send();
        }
    }
}
