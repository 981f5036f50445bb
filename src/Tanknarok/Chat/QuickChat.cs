/*
 * Turns two keyboard presses of keys 1 to 4 into one of sixteen quick-chat messages for the local
 * player. Update first waits out a cooldown after each message, then counts down the selection
 * window; a first key is stored in lastOption and opens a selectionDuration window, and a second
 * key inside it sends index lastOption * 4 + newOption through Chat. Chat raises OnNewMessage for
 * the UI and the network relay, and remote messages come in through the same method with
 * networkEvent true.
 */
using System;
using UnityEngine;
using Rewired;

namespace Tanknarok.Chat
{
    public class QuickChat : MonoBehaviour
    {
        public enum QuickChatOption { OPTION1, OPTION2, OPTION3, OPTION4, NONE }

        [SerializeField] private TankPropertiesList tankList;

        private Rewired.Player rewiredPlayer;
        private QuickChatOption currentOption = QuickChatOption.NONE;
        private QuickChatOption lastOption;

        /// <summary>
        /// Seconds a first choice stays pending before it is cleared back to NONE.
        /// </summary>
        private float selectionDuration = 2.0f;
        /// <summary>
        /// Lockout after a message is sent, during which Update ignores all input.
        /// </summary>
        [SerializeField] private float messageDelay = 2.5f;
        private float timer = 0;
        private float newMessageTimer = 0;

        public Action<Players, int, bool> OnNewMessage = null;
        public Action<QuickChatOption> OnChatSelected = null;


        private void Start()
        {
            rewiredPlayer = ReInput.players.GetPlayer(0);
            lastOption = currentOption;
        }


        private void Update()
        {
            // While the cooldown runs the rest of Update is skipped, so keys pressed then are lost
            // and the selection timer is frozen.
            if (newMessageTimer > 0f)
            {
                newMessageTimer -= Time.deltaTime;
                return;
            }

            if (timer > 0)
            {
                // Clamping to 0 lets the exact equality check below fire when the window runs out,
                // dropping the pending first choice.
                timer = Mathf.Max(timer - Time.deltaTime, 0f);
                if (timer == 0)
                    OptionChanged(QuickChatOption.NONE);
            }

            var input = FetchInput();
            if (input == QuickChatOption.NONE && timer > 0)
                return;

            if (input != QuickChatOption.NONE)
                OptionChanged(input);
        }

        private void OptionChanged(QuickChatOption newOption)
        {
            if (newOption != QuickChatOption.NONE)
                timer = selectionDuration;

            if (lastOption != QuickChatOption.NONE && newOption != QuickChatOption.NONE)
            {
                // Example: keys 2 then 3 give OPTION2 (1) and OPTION3 (2), so index 1 * 4 + 2 = 6,
                // the seventh entry of QuickChatUtils.
                int messageIndex = (int) lastOption * 4 + (int) newOption;
                Chat(tankList.GetTank(rewiredPlayer).Player, messageIndex);
                newMessageTimer = messageDelay;
                // Clears lastOption so the next key press starts a new pair.
                OptionChanged(QuickChatOption.NONE);
            }
            else
                lastOption = newOption;
        }


        private QuickChatOption FetchInput()
        {
            var option = FetchKeyboardInput();
            if (option != QuickChatOption.NONE)
                return option;
            return FetchControllerInput();
        }

        private QuickChatOption FetchControllerInput()
        {
            return QuickChatOption.NONE;
        }

        private QuickChatOption FetchKeyboardInput()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
                return QuickChatOption.OPTION1;
            if (Input.GetKeyDown(KeyCode.Alpha2))
                return QuickChatOption.OPTION2;
            if (Input.GetKeyDown(KeyCode.Alpha3))
                return QuickChatOption.OPTION3;
            if (Input.GetKeyDown(KeyCode.Alpha4))
                return QuickChatOption.OPTION4;
            return QuickChatOption.NONE;
        }

        //-----------------------------------------------------------------------------------------
        public void Chat(Players playerID, int index, bool networkEvent = false)
        {
            // Listeners are invoked before the text lookup and receive the raw index; the
            // looked-up text is used only for the debug log.
            OnNewMessage?.Invoke(playerID, index, networkEvent);

            var message = QuickChatUtils.GetChatMessage(index);

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.PLAYER_EXPRESSION))
                Debug.Log("<color=yellow> NEW CHAT: " + message + "</color>");
        }
    }
}
