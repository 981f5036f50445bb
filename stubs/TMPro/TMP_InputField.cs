// Stand-in for TextMeshPro: the input field keeps its text, takes the selection when activated and tells onDeselect when the event system selects something else.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IDeselectHandler
    {
        [System.Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [field: SerializeField]
        public string text { get; set; } = "";

        [field: SerializeField]
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public void SetTextWithoutNotify(string input)
        {
            text = input;
        }

        public void ActivateInputField()
        {
            Select();
        }

        public void DeactivateInputField()
        {
        }

        public void OnDeselect(BaseEventData eventData)
        {
            onDeselect.Invoke(text);
        }
    }
}
