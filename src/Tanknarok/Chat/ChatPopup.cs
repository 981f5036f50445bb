/*
 * A chat bubble that tracks a world Transform on screen and scales in and then out over a fixed
 * lifetime. Initialize caches the RectTransform, sets the durations and hides the bubble with the
 * timer already at the end. Activate sets the text and target and restarts the timer at zero. The
 * owner calls UpdateBehaviour every frame; it advances the timer, applies the scale curves,
 * repositions the bubble and raises OnFinished once when the lifetime ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tanknarok.Chat
{
    public class ChatPopup : MonoBehaviour
    {
        [SerializeField]
        private Text textField;

        [SerializeField]
        private AnimationCurveVariable popupAnimCurve;

        [SerializeField]
        private AnimationCurveVariable dissapearAnimCurve;

        private float inOutDuration = .3f;
        private float totalDuration = 2.0f;

        [SerializeField]
        private Vector3 positionOffset = new Vector3(0, 1, 0);

        private float timer;

        [SerializeField]
        private RectTransform scalerRect;

        private RectTransform myRect;

        private Transform followTarget;
        public System.Action<ChatPopup> OnFinished;

        public void Initialize(float totalDuration, float inoutDuration)
        {
            myRect = GetComponent<RectTransform>();

            this.totalDuration = totalDuration;
            this.inOutDuration = inoutDuration;

            // The timer starts at totalDuration, so UpdateBehaviour does nothing until Activate
            // resets it.
            timer = totalDuration;
            scalerRect.localScale = Vector3.zero;
        }

        public void Activate(string text, Transform followTarget)
        {
            textField.text = text;
            this.followTarget = followTarget;
            timer = 0;
        }

        public void UpdateBehaviour(ref Camera mainCamera)
        {
            if(timer < totalDuration)
            {
                // The clamp makes the timer land exactly on totalDuration, so the equality check
                // below succeeds exactly once per activation.
                timer = Mathf.Min(timer + Time.deltaTime, totalDuration);
                UpdateScale();
                UpdatePosition(mainCamera);
                if (timer == totalDuration)
                {
                    // The timer stays at totalDuration afterwards, so later calls skip all work
                    // until the next Activate.
                    OnFinished?.Invoke(this);
                    followTarget = null;
                }
            }

        }

        private void UpdatePosition(Camera mainCamera)
        {
            if(followTarget != null)
            {
                var targetScreenPosition = mainCamera.WorldToScreenPoint(followTarget.position);
                // WorldToScreenPoint returns pixel coordinates, so the offset is applied in screen
                // pixels (one pixel up by default).
                myRect.position = targetScreenPosition + positionOffset;
            }
        }

        private void UpdateScale()
        {
            // The two checks are independent. If inOutDuration exceeds half of totalDuration, both
            // run in the same frame and the pop-out scale overwrites the pop-in scale.
            if (CheckPopInAnim())
            {
                //pop in
                float t = timer / inOutDuration;
                // For example, timer 0.1 with inOutDuration 0.25 gives t = 0.4 on the pop-in
                // curve.
                ChangeScale(popupAnimCurve, t);
            }

            if (CheckPopOutAnim())
            {
                //pop out
                float t = (timer - (totalDuration - inOutDuration)) / inOutDuration;
                // For example, total 2.5, in/out 0.25 and timer 2.4 give t = (2.4 - 2.25) / 0.25 =
                // 0.6.
                ChangeScale(dissapearAnimCurve, t);

            }

        }

        private void ChangeScale(AnimationCurveVariable animCurve, float t)
        {
            scalerRect.localScale = Vector3.one * animCurve.Variable.Evaluate(t);
        }

        private bool CheckPopInAnim()
        {
            return timer < inOutDuration;
        }

        private bool CheckPopOutAnim()
        {
            return timer > (totalDuration - inOutDuration);
        }
    }
}
