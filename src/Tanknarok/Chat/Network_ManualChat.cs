/*
 * Relays manual chat over Bolt: messages raised locally by ManualChat are sent to other peers as
 * ManualChatEvent, and received ones go to ManualChat.Chat with networkEvent true unless
 * ChatMuting reports the sender as muted. The send handler skips those flagged messages, so a
 * received message is not sent out again.
 */
using Bolt;
using UnityEngine;

namespace Tanknarok.Chat
{
    [RequireComponent(typeof(ManualChat))]
    public class Network_ManualChat : GlobalEventListener
    {
        private ManualChat manualChat;


        /// <summary>
        /// Returning true keeps this listener registered across Bolt startup and shutdown.
        /// </summary>
        public override bool PersistBetweenStartupAndShutdown() => true;


        private void Start()
        {
            manualChat = GetComponent<ManualChat>(); 
            manualChat.OnNewMessage += SendQuickChatEvent;
        }

        public override void OnEvent(ManualChatEvent evnt)
        {
            if (ChatMuting.script.IsPlayerMuted((Players) evnt.PlayerID)) 
                return;
            manualChat.Chat((Players) evnt.PlayerID, evnt.Message, true);
        }

        private void SendQuickChatEvent(Players player, string chatMessage, bool networkEvent)
        {
            if (networkEvent)
                return;

            var evnt = ManualChatEvent.Create(GlobalTargets.Others);
            evnt.PlayerID = (int) player;
            evnt.Message = chatMessage;
            evnt.Send();
        }
    }
}
