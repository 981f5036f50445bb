/*
 * Animates one radial menu slot with two separate timers advanced in Update: activationTimer
 * scales the slot from zero to full size as it is shown or hidden, and selectionTimer grows it by
 * selectedAdditionalScale and blends its colour toward selectedColor while highlighted. SetActive
 * and Select only set flags; each timer then moves by Time.deltaTime toward its limit every frame
 * until it gets there. Start caches the initial scale and colour, which the selection animation
 * treats as its resting state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tanknarok.Chat
{
    public class RadialMenuElement : MonoBehaviour
    {
        [SerializeField] private Vector3 selectedAdditionalScale = new Vector3(0.2f, 0.2f, 0.2f);
        [SerializeField] private float selectionAnimDuration = 0.3f;
        [SerializeField] private float activationDuration = 0.15f;

        private RectTransform rectTransform;
        [SerializeField] private AnimationCurveVariable selectionAnimCurve;
        private float selectionTimer;
        [SerializeField] private bool selected;
        [SerializeField] private Color selectedColor;
        private Color initialColor;
        [SerializeField] private Image elementUI;
        private Vector3 initialScale;
        private bool active;
        private float activationTimer = 0;
        [SerializeField] Image iconComponent;
        
        private int elementIndex;


        // Exposed to outside (bleh)
        public bool Ready { get { return activationTimer == 0f; } }


        public void Initialize(int index, Sprite icon)
        {
            elementIndex = index;
            iconComponent.sprite = icon;
        }

        public int GetElementIndex() => elementIndex;

        
        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            initialScale = rectTransform.localScale;
            initialColor = elementUI.color;
            // Applies the activation scale at once, so a slot that starts inactive is drawn at its
            // collapsed size from the first frame.
            ActivationAnimUpdate();
        }

        private void Update()
        {
            if(CheckIfSelectionTimerNeedsUpdate())
                SelectionAnimUpdate();
            // Runs after the selection update, so when both animate in one frame the activation
            // scale is the one left on the transform.
            if (CheckIfActivationTimerNeedsUpdate())
                ActivationAnimUpdate();
        }

        private void SelectionAnimUpdate()
        {
            UpdateTimer();

            float t = selectionTimer / selectionAnimDuration;
            UpdateScale(t, initialScale, selectedAdditionalScale, selectionAnimCurve.Variable);
            UpdateColor(t);
        }

        private void ActivationAnimUpdate()
        {
            float timerDelta = active ? Time.deltaTime : -Time.deltaTime;
            activationTimer = Mathf.Clamp(activationTimer + timerDelta, 0f, activationDuration);
            float t = activationTimer / activationDuration;
            UpdateScale(t, Vector3.zero, Vector3.one, selectionAnimCurve.Variable);
        }

        private void UpdateTimer()
        {
            var timerDelta = selected ? Time.deltaTime : -Time.deltaTime;
            selectionTimer = Mathf.Clamp(selectionTimer + timerDelta, 0f, selectionAnimDuration);
        }

        public void SetActive(bool value)
        {
            active = value;
            if (active)
            {
                // Reactivation restarts the highlight from zero and applies its t = 0 scale and
                // colour at once.
                selectionTimer = 0f;
                SelectionAnimUpdate();
            }
        }

        public void Select(bool value)
        {
            // Highlight changes on an inactive slot are ignored.
            if (active == false) return;

            selected = value;
        }
        
        private void UpdateScale(float t, Vector3 fromScale, Vector3 additionalScale, AnimationCurve animCurve)
        {
            // Example: with the default selectedAdditionalScale of 0.2 and a curve giving 0.5 at
            // the current t, a unit scale becomes 1.1.
            rectTransform.localScale = fromScale + additionalScale * animCurve.Evaluate(t);
        }
        
        private void UpdateColor(float t)
        {
            elementUI.color = Color.Lerp(initialColor, selectedColor, t);
        }

        private bool CheckIfSelectionTimerNeedsUpdate()
        {
            return (selected && selectionTimer < selectionAnimDuration) || (!selected && selectionTimer > 0);
        }

        private bool CheckIfActivationTimerNeedsUpdate()
        {
            return (active && activationTimer < activationDuration) || (!active && activationTimer > 0f);
        }
    }
}
