/*
 * Shows each quick-chat message as a popup that follows the sender's tank, drawing ChatPopup
 * instances from a pool. Four popups are made in Start and one more is created whenever the pool
 * runs dry, so the pool grows to the largest number shown at once. A popup carries the
 * OnMessagePopupDone handler while it is shown and goes back to the pool when it raises
 * OnFinished; Update passes the main camera to every active popup each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tanknarok.Chat
{
    public class QuickChatUI : MonoBehaviour
    {
        private List<ChatPopup> activeMessagePopups = new List<ChatPopup>();
        private Queue<ChatPopup> availableMessagePopups = new Queue<ChatPopup>();

        [SerializeField] private ChatPopup messagePopupPrefab;
        private Camera mainCamera;

        [Header("Duration")]
        [SerializeField] private float totalDuration = 2.5f;
        [SerializeField] private float inoutDuration = 0.25f;

        [SerializeField] private QuickChat quickChat;
        [SerializeField] private TankPropertiesList tankList;


        private void Start()
        {
            mainCamera = Camera.main;

            quickChat.OnNewMessage += OnNewMessage;

            for (int i = 0; i < 4; i++)
                CreateNewMessagePopupInstance();
        }

        private void CreateNewMessagePopupInstance()
        {
            var newChatPopup = Instantiate(messagePopupPrefab, transform);
            newChatPopup.Initialize(totalDuration, inoutDuration);
            availableMessagePopups.Enqueue(newChatPopup);
        }

        private void OnNewMessage(Players player, int messageIndex, bool networkEvent)
        {
            var message = QuickChatUtils.GetChatMessage(messageIndex);

            var messagePopup = GetAvailableMessagePopup();
            messagePopup.Activate(message, tankList.GetTank(player).Tank.transform);

            // Subscribed on each activation and removed in OnMessagePopupDone, so this class
            // attaches one handler per showing of a reused popup.
            messagePopup.OnFinished += OnMessagePopupDone;
            activeMessagePopups.Add(messagePopup);
        }

        private void OnMessagePopupDone(ChatPopup messagePopup)
        {
            messagePopup.OnFinished -= OnMessagePopupDone;
            activeMessagePopups.Remove(messagePopup);

            availableMessagePopups.Enqueue(messagePopup);
        }

        //-----------------------------------------------------------------------------------------
        private ChatPopup GetAvailableMessagePopup()
        {
            // An empty pool makes a new instance rather than taking over a popup that is still
            // showing.
            if (availableMessagePopups.Count == 0)
            {
                CreateNewMessagePopupInstance();
            }

            return availableMessagePopups.Dequeue();
        }

        //-----------------------------------------------------------------------------------------
        private void Update()
        {
            UpdatePopupMessages();
        }

        private void UpdatePopupMessages()
        {
            // Walking backwards keeps the loop valid if a popup finishes during its update and
            // OnMessagePopupDone removes it from the list.
            for (int i = activeMessagePopups.Count - 1; i >= 0; i--)
                activeMessagePopups[i].UpdateBehaviour(ref mainCamera);
        }
    }
}
