// Stand-in for TextMeshPro: the input field keeps its text, is focused when selected or activated (all of its text selected, so the first characters typed replace it), takes the characters typed while focused and tells onDeselect when the event system selects something else.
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

        private bool focused;
        private bool allSelected;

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
            Focus();
        }

        public void DeactivateInputField()
        {
            focused = false;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            Focus();
        }

        private void Focus()
        {
            allSelected |= !focused;
            focused = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            focused = false;
            onDeselect.Invoke(text);
        }

        private void Update()
        {
            if (focused && Input.inputString.Length > 0)
            {
                text = allSelected ? Input.inputString : text + Input.inputString;
                allSelected = false;
            }
        }

        private void OnDisable()
        {
            focused = false;
        }
    }
}
