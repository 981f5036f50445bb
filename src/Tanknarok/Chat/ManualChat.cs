/*
 * Lets the player type a chat message, using keyboard input from Rewired player 0, and rate-limits
 * what gets sent. Update opens the input field one frame after StartTyping, polls buttons only
 * while InitBolt.Running, and gradually lowers the message counter. StopTyping(true) passes the
 * text to Chat, which counts local messages. Chat raises OnNewMessage, or raises OnMessageDisabled
 * with a wait in seconds once the limit is exceeded. The static OnStartTyping and OnEndTyping
 * events tell other components when typing begins and ends.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Tanknarok.Chat
{
    public class ManualChat : MonoBehaviour
    {
        private float selectionDuration = 2f;

        [SerializeField]
        private TankPropertiesList tankList;
        private Player rewiredPlayer;

        private string emptyField = "";
        private string chatMessage = "";

        private float timer;
        [SerializeField]
        private TMP_InputField inputField;

        private bool isTyping;
        public bool IsTyping { get { return isTyping; } }

        private bool inputFieldHasBeenActivated;

        [SerializeField]
        private int messagesPerFiveSeconds = 3;
        private int messageCount;
        private float messageCountUpdateFrequency;
        private float nextUpdateTime;
        private int maxPenaltyDelay = 4;
        private bool chatPenalty;
        private int maxPenaltyStrikes;
        private int penaltyStrikes;
        public System.Action<Players, string, bool> OnNewMessage;
        public System.Action<int> OnMessageDisabled;


        public static System.Action OnStartTyping;
        public static System.Action OnEndTyping;

        void Start()
        {
            rewiredPlayer = ReInput.players.GetPlayer(0);

            inputField.DeactivateInputField();
            inputField.gameObject.SetActive(false);

            // With 3 messages per five seconds, the counter drops by one every 5/3 ≈ 1.667
            // seconds.
            messageCountUpdateFrequency = 5f / messagesPerFiveSeconds;
            nextUpdateTime = messageCountUpdateFrequency;
            // For example, 4 / 1.667 = 2.4 rounds to 2, so the counter is capped at 3 + 2 = 5.
            maxPenaltyStrikes = Mathf.RoundToInt(maxPenaltyDelay / messageCountUpdateFrequency);

            // Losing focus cancels typing without sending.
            inputField.onDeselect.AddListener((string a) =>
            {
                OnInputFieldDefocused();
            });


        }

        private void StartTyping()
        {
            inputField.gameObject.SetActive(true);
            isTyping = true;
            inputFieldHasBeenActivated = false;
            OnStartTyping?.Invoke();
        }

        private void StopTyping(bool sendMessage)
        {
            isTyping = false;

            // Empty text is never sent, but the field is still cleared and closed below.
            if (sendMessage && inputField.text.Length > 0)
            {
                chatMessage = inputField.text;
                try
                {
                    // If GetTank returns no tank for this player, the NullReferenceException is
                    // caught, the error is only logged and the message is dropped.
                    Chat(tankList.GetTank(rewiredPlayer).Player, chatMessage);
                }catch(System.NullReferenceException)
                {
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.PLAYER_EXPRESSION))
                    {
                        Debug.LogError("ManualChat | Error when trying to get tank player");
                    }
                }
                
            }

            // Runs on both the send and cancel paths, so the next StartTyping always begins with
            // an empty field.
            inputField.text = emptyField;
            inputField.DeactivateInputField();
            inputField.gameObject.SetActive(false);

            OnEndTyping?.Invoke();
        }

        private void OnInputFieldDefocused()
        {
            StopTyping(false);
        }

        void Update()
        {
            //has to activate inputfield one frame after keypressed
            if(isTyping && !inputFieldHasBeenActivated)
            {
                inputField.ActivateInputField();
                inputFieldHasBeenActivated = true;
            }
            FetchKeyboardInput();


            // Each local send pushes nextUpdateTime forward, so sending quickly also delays the
            // counter's decay.
            if(messageCount > 0 && Time.time > nextUpdateTime)
            {
                messageCount--;
                nextUpdateTime = Time.time + messageCountUpdateFrequency;
            }


        }

        private void FetchKeyboardInput()
        {
            if (!InitBolt.Running)
            {
                return;
            }
            if (!isTyping)
            {
                if (rewiredPlayer.GetButtonDown(RewiredInputStrings.generalStartChat))
                {
                    StartTyping();
                }
            }
            else
            {
                // Finish is checked before quit, so if both are pressed in the same frame the
                // message is sent.
                if (rewiredPlayer.GetButtonDown(RewiredInputStrings.chatTextFinish))
                {
                    StopTyping(true);
                }
                else if (rewiredPlayer.GetButtonDown(RewiredInputStrings.chatTextQuit))
                {
                    StopTyping(false);
                }
            }
        }

        public void Chat(Players playerID, string message, bool networkEvent = false)
        {
            if (!networkEvent)
            {
                // For example, at 3 per five seconds a fourth message inside the window makes
                // count 4 and strikes 1. It is blocked, and OnMessageDisabled receives round(1 ×
                // 1.667) = 2.
                messageCount = Mathf.Min(messageCount + 1, messagesPerFiveSeconds + maxPenaltyStrikes);
                penaltyStrikes = Mathf.Max(messageCount - messagesPerFiveSeconds, 0);
                nextUpdateTime = Time.time + messageCountUpdateFrequency;
            }

            // Network messages skip the limit entirely and never change the counter.
            if (networkEvent || messageCount <= messagesPerFiveSeconds) //chatpanalty
            {
                OnNewMessage?.Invoke(playerID, message, networkEvent);
            }
            else
            {
                OnMessageDisabled?.Invoke(Mathf.RoundToInt(penaltyStrikes * messageCountUpdateFrequency));
            }
        }
    }
}
