/*
 * Shows manual chat messages in a scrolling window built from a pool of element instances.
 * ManualChat's events drive it: typing start shows the input and message groups, typing end hides
 * the input and restarts the hide countdown, and each new message or chat-disabled notice takes a
 * pooled element, sets its rich text, moves it to the bottom and plays a sound. Update hides the
 * message group once the player is not typing and visibleOnNewMessageDuration seconds have passed
 * since the last message or the end of typing. timeOfNewMessage and messagesVisible are the state
 * shared between these handlers and Update.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Tanknarok.Chat
{
    //---------------------------------------------------------------------------------------------
    public class ManualChatWindowUI : MonoBehaviour
    {
        [SerializeField]private ChatWindowElement chatWindowElementPrefab = default;
        [SerializeField]private ManualChat manualChat = default;
        [SerializeField]private Transform chatWindowTransform = default;
        [SerializeField]private Scrollbar scrollBar = default;
        [SerializeField]private CanvasGroupAlphaAnimator inputCanvasGroup = default;
        [SerializeField]private CanvasGroupAlphaAnimator messageCanvasGroup = default;
        /// <summary>
        /// Seconds the message group stays up after the last message or the end of typing; with the
        /// default 6, a message at Time.time 10 keeps it visible until just past 16.
        /// </summary>
        [SerializeField]private float visibleOnNewMessageDuration = 6f;

        [SerializeField]private bool useColoredNicknames = true;

        private float timeOfNewMessage;
        private bool messagesVisible;
        /// <summary>
        /// Elements currently showing text, oldest first; the head is the one taken over when no
        /// unused element is left.
        /// </summary>
        private Queue<ChatWindowElement> activeMessages = new Queue<ChatWindowElement>();
        /// <summary>
        /// Unused instances made in Start; elements are taken from here until it is empty and are
        /// never put back.
        /// </summary>
        private Queue<ChatWindowElement> availableMessages = new Queue<ChatWindowElement>();
        [SerializeField] private TankPropertiesList tankList;
        [SerializeField, FMODUnity.EventRef] private string newMessageSnd;

        //-----------------------------------------------------------------------------------------
        private void Start()
        {
            // Ten elements are made up front, which caps the window at ten messages because later
            // messages take over the oldest active one.
            for (var i = 0; i < 10; i++)
            {
                CreateNewMessageElementInstance();
            }

            // OnStartTyping and OnEndTyping are static events on ManualChat, while the other two
            // belong to the assigned instance; all four are removed in OnDestroy so the static
            // ones stop calling into a destroyed window.
            ManualChat.OnStartTyping += OnStartTyping;
            ManualChat.OnEndTyping += OnEndTyping;
            manualChat.OnNewMessage += OnNewMessage;
            manualChat.OnMessageDisabled += OnMessageDisabled;
        }

        private void OnDestroy()
        {
            ManualChat.OnStartTyping -= OnStartTyping;
            ManualChat.OnEndTyping -= OnEndTyping;
            manualChat.OnNewMessage -= OnNewMessage;
            manualChat.OnMessageDisabled -= OnMessageDisabled;
        }

        //-----------------------------------------------------------------------------------------
        private void OnStartTyping()
        {
            inputCanvasGroup.Toggle(true);
            messageCanvasGroup.Toggle(true);
            messagesVisible = true;
        }

        private void OnEndTyping()
        {
            inputCanvasGroup.Toggle(false);
            // The countdown starts when typing ends, so the messages stay up for the full duration
            // afterwards.
            timeOfNewMessage = Time.time;
        }

        //-----------------------------------------------------------------------------------------
        private void Update()
        {
            // Hide the messages again, if there are no new messages after a while
            if (!manualChat.IsTyping && messagesVisible && Time.time > timeOfNewMessage + visibleOnNewMessageDuration)
            {
                messageCanvasGroup.Toggle(false);
                messagesVisible = false;
            }

            // Always stick to the newest message
            if (messagesVisible)
            {
                scrollBar.value = 0;
            }
        }

        //-----------------------------------------------------------------------------------------
        private void CreateNewMessageElementInstance()
        {
            var newChatWindowElement = Instantiate(chatWindowElementPrefab, chatWindowTransform);
            newChatWindowElement.Initialize();
            availableMessages.Enqueue(newChatWindowElement);
        }

        //-----------------------------------------------------------------------------------------
        private void OnNewMessage(Players player, string newChatMessage, bool networkEvent)
        {
            var messageElement = GetAvailableMessageElement();
            messageElement.SetText(ComposeMessage(player, newChatMessage));
            ShowMessage(messageElement);
        }

        private void ShowMessage(ChatWindowElement messageElement)
        {
            // Placing the element last in the hierarchy puts a new or taken-over element at the
            // bottom of the list, and re-enqueueing makes it the newest entry in activeMessages.
            messageElement.transform.SetAsLastSibling();

            activeMessages.Enqueue(messageElement);

            scrollBar.value = 0;

            messageCanvasGroup.Toggle(true);
            timeOfNewMessage = Time.time;
            messagesVisible = true;
            
            FMODUnity.RuntimeManager.PlayOneShot(newMessageSnd);
        }

        //-----------------------------------------------------------------------------------------
        private void OnMessageDisabled(int seconds)
        {
            var messageElement = GetAvailableMessageElement();

            var messageBuilder = new StringBuilder();
            messageBuilder.AppendFormat("<color=yellow>Chat disabled for {0} seconds</color>", seconds);

            messageElement.SetText(messageBuilder);
            ShowMessage(messageElement);
        }

        //-----------------------------------------------------------------------------------------
        private StringBuilder ComposeMessage(Players player, string newChatMessage)
        {
            var newMessage = new StringBuilder();
            if (useColoredNicknames)
            {
                // The nickname is tinted with the tank material's _TextColor as six-digit hex
                // without alpha; a colour of (1,0,0) and nickname P1 give
                // <color=#FF0000>P1:</color> followed by a space and the message.
                newMessage.AppendFormat("<color=#{0}>{1}:</color> {2}", 
                                        ColorUtility.ToHtmlStringRGB(tankList.GetTank(player).PlayerMaterial.GetColor("_TextColor")), tankList.GetTank(player).Nickname, newChatMessage);
            }
            else
            {
                newMessage.AppendFormat("<color=yellow>{0}</color>{1}", 
                                        tankList.GetTank(player).Nickname, newChatMessage);
            }

            return newMessage;
        }

        private ChatWindowElement GetAvailableMessageElement()
        {
            // When every pooled element is in use, the oldest active one is taken over;
            // ShowMessage then re-enqueues it as the newest.
            if (availableMessages.Count == 0)
            {
                return activeMessages.Dequeue();
            }

            return availableMessages.Dequeue();
        }
    }
}
