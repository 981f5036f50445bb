/*
 * A chat line that hides itself in Initialize and reappears whenever SetText gives it a
 * StringBuilder for its TMP_Text component.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace Tanknarok.Chat
{
    [RequireComponent(typeof(TMP_Text))]
    public class ChatWindowElement : MonoBehaviour
    {
        TMP_Text textComponent;

        public void Initialize()
        {
            //Any type of text component that the Localization could use
            textComponent = GetComponent<TMP_Text>();
            gameObject.SetActive(false);
        }

        public void SetText(StringBuilder text)
        {
            gameObject.SetActive(true);
            // Initialize must run first; otherwise textComponent is unassigned.
            textComponent.SetText(text);
        }
    }
}
