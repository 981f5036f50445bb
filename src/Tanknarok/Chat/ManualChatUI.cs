/*
 * Shows incoming chat messages as pooled ChatPopup bubbles over the sender's tank. Start creates
 * four popups in advance. Each OnNewMessage takes a popup from the queue, creating one if the
 * queue is empty, and activates it. The popup stays in the active list until its OnFinished
 * returns it to the queue. Update drives every active popup with the main camera.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tanknarok.Chat
{
    public class ManualChatUI : MonoBehaviour
    {
        private List<ChatPopup> activeMessagePopups = new List<ChatPopup>();
        private Queue<ChatPopup> availableMessagePopups = new Queue<ChatPopup>();

        [SerializeField]
        private ChatPopup messagePopupPrefab;

        [Header("Duration")]
        [SerializeField]
        private float totalDuration = 2.5f;

        [SerializeField]
        private float inoutDuration = .25f;

        private Camera mainCamera;

        [SerializeField]
        private ManualChat manualChat;

        [SerializeField]
        private TankPropertiesList tankList;

        void Start()
        {

            mainCamera = Camera.main;

            manualChat.OnNewMessage += OnNewMessage;
            for (int i = 0; i < 4; ++i)
            {
                CreateNewMessagePopupInstance();
            }
        }

        private void OnNewMessage(Players player, string newChatMessage, bool networkEvent)
        {
            var messagePopup = GetAvailableMessagePopup();
            // The sender must have a tank in the list; otherwise GetTank or .Tank fails here.
            messagePopup.Activate(newChatMessage, tankList.GetTank(player).Tank.transform);

            // Attached on each activation and removed in OnMessagePopupDone, so a reused popup
            // never holds more than one handler.
            messagePopup.OnFinished += OnMessagePopupDone;
            activeMessagePopups.Add(messagePopup);
        }

        private void OnMessagePopupDone(ChatPopup messagePopup)
        {
            messagePopup.OnFinished -= OnMessagePopupDone;
            activeMessagePopups.Remove(messagePopup);
            availableMessagePopups.Enqueue(messagePopup);
        }

        private ChatPopup GetAvailableMessagePopup()
        {
            if(availableMessagePopups.Count == 0)
            {
                CreateNewMessagePopupInstance();
            }

            return availableMessagePopups.Dequeue();
        }

        private void CreateNewMessagePopupInstance()
        {
            ChatPopup pm = Instantiate(messagePopupPrefab, this.transform);
            pm.Initialize(totalDuration, inoutDuration);
            availableMessagePopups.Enqueue(pm);

        }

        void Update()
        {
            UpdatePopupMessages();
        }

        private void UpdatePopupMessages()
        {
            // Iterates backwards because OnFinished inside UpdateBehaviour removes the popup from
            // this list; a forward loop would skip the element after it.
            for (int i = activeMessagePopups.Count - 1; i >= 0; --i)
            {
                activeMessagePopups[i].UpdateBehaviour(ref mainCamera);
            }
        }
    }
}
