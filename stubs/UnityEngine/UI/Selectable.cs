// Stand-in for UnityEngine UI: selectables keep navigation, colours and values and take the selection when pressed; value changes and clicks invoke their listeners; a focused input field takes typed digits and characters, the first replacing the text it had on gaining focus, and shows its text in its text component.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public Selectable selectOnUp { get; set; }

        public Selectable selectOnDown { get; set; }

        public Selectable selectOnLeft { get; set; }

        public Selectable selectOnRight { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler
    {
        [field: SerializeField]
        public Navigation navigation { get; set; }

        [field: SerializeField]
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white };

        [field: SerializeField]
        public bool interactable { get; set; } = true;

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (interactable)
            {
                Select();
            }
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public Selectable FindSelectableOnUp()
        {
            // Always the explicitly set neighbour, possibly null; Unity returns it only in
            // explicit navigation mode and otherwise searches for one.
            return navigation.selectOnUp;
        }

        public Selectable FindSelectableOnDown()
        {
            return navigation.selectOnDown;
        }

        public Selectable FindSelectableOnLeft()
        {
            return navigation.selectOnLeft;
        }

        public Selectable FindSelectableOnRight()
        {
            return navigation.selectOnRight;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [field: SerializeField]
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool on = true;

        public bool isOn
        {
            get { return on; }
            set { on = value; }
        }
    }

    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float min;
        [SerializeField] private float max = 1f;
        [SerializeField] private float current;

        [field: SerializeField]
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                Set(current);
            }
        }

        public float value
        {
            get { return current; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            float clamped = Mathf.Clamp(input, min, max);
            if (clamped != current)
            {
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// Neither clamped nor reported to listeners here, unlike Unity's scrollbar, which keeps
        /// value between 0 and 1 and fires onValueChanged.
        /// </summary>
        [field: SerializeField]
        public float value { get; set; }
    }

    public class Dropdown : Selectable
    {
        /// <summary>
        /// Set without firing a change event, unlike Unity's dropdown.
        /// </summary>
        [field: SerializeField]
        public int value { get; set; }
    }

    public class InputField : Selectable
    {
        private bool focused;
        private bool allSelected;

        [SerializeField]
        private string m_Text = "";

        // The Text that shows the field's text.
        [field: SerializeField]
        public Text textComponent { get; set; }

        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value;
                if (textComponent != null)
                {
                    textComponent.text = value;
                }
            }
        }

        public void ActivateInputField()
        {
            Focus();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            Focus();
        }

        // Gaining focus selects all of the text, so what is typed first replaces it.
        private void Focus()
        {
            allSelected |= !focused;
            focused = true;
        }

        // A focused field takes the digits typed on the keyboard (the host's keys) and the characters typed.
        private void Update()
        {
            string typed = "";
            for (KeyCode key = KeyCode.Alpha0; focused && key <= KeyCode.Alpha9; key++)
            {
                if (Input.GetKeyDown(key))
                {
                    typed += (char)('0' + (key - KeyCode.Alpha0));
                }
            }
            if (focused)
            {
                typed += Input.inputString;
            }
            if (typed.Length > 0)
            {
                text = allSelected ? typed : text + typed;
                allSelected = false;
            }
        }

        private void OnDisable()
        {
            focused = false;
        }

        /// <summary>
        /// Moves no caret here; Unity moves it to the end of the text.
        /// </summary>
        public void MoveTextEnd(bool shift)
        {
        }
    }
}
