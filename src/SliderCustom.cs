/*
 * Base for arrow-stepped menu sliders on a Unity Slider. Horizontal input and mouse clicks move it
 * one unit, and the left and right arrows are hidden at the minimum and maximum. Initialize
 * fetches the Slider and hooks ChangeValue to its changes. ChangeValue refreshes the arrows and
 * calls UpdateButtonText, which subclasses override together with SetupSlider.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SliderCustom : SelectableCustom
{
    [SerializeField] protected TMP_Text text;
    protected Slider slider;
    [SerializeField] private FlashingUI leftArrow, rightArrow;
    [SerializeField] protected bool useArrows = true;

    protected bool initialized = false;
    protected bool selected = false;

    public virtual void Initialize()
    {
        slider = GetComponent<Slider>();
        // Only the first call adds the listener, so one value change runs ChangeValue once
        // however often Initialize is called.
        if (!initialized)
            slider.onValueChanged.AddListener((float a) => { ChangeValue(); });
        initialized = true;
    }
    private void OnEnable()
    {
    }

    /// <summary>
    /// Deselecting on disable clears the selection state and resets the label color when the widget
    /// is hidden.
    /// </summary>
    private void OnDisable()
    {
        Deselect();
    }

    protected virtual void SetupSlider()
    {

    }
    public virtual void ChangeValue()
    {
        if (!initialized)
            Initialize();

        UpdateArrows();

        UpdateButtonText();
    }

    protected virtual void UpdateButtonText()
    {
        // Transport the value to a text thing.
    }

    /// <summary>
    /// E.g. with range 0 to 3, value 3 hides the right arrow and shows the left; locked or
    /// arrowless sliders are left alone.
    /// </summary>
    private void UpdateArrows()
    {
        if (!editable || !useArrows)
            return;

        if (slider.value == slider.maxValue)
            rightArrow.Hide();
        else
            rightArrow.Show();

        if (slider.value == slider.minValue)
            leftArrow.Hide();
        else
            leftArrow.Show();
    }

    public override void Select()
    {
        base.Select();

        UpdateArrows();
        ToggleArrows(true);
    }

    public override void Deselect()
    {
        ToggleArrows(false);

        base.Deselect();
    }

    protected override void SetInteractable(bool interactable = true)
    {
        if (interactable)
            UpdateArrows();
        else
        {
            leftArrow.Hide();
            rightArrow.Hide();
        }
    }

    /// <summary>
    /// Only records selected; arrow visibility itself is handled by UpdateArrows.
    /// </summary>
    private void ToggleArrows(bool value)
    {
        if (!editable && value || !useArrows)
            return;

        if (!initialized)
            Initialize();

        selected = value;
    }


    /// <summary>
    /// Moves one unit. Clamped, left stops at 0. Unclamped, left from 0 wraps to maxValue and right
    /// uses (value + 1) mod (maxValue + 1), so with maxValue 3 right from 3 gives 0.
    /// </summary>
    public override void HorizontalAction(Direction direction, bool clamped = true)
    {
        if (!editable)
            return;

        float preValue = slider.value;

        switch (direction)
        {
            case Direction.LEFT:
                if(clamped)
                    slider.value = slider.value - 1 < 0 ? 0 : slider.value - 1;
                else
                    slider.value = slider.value - 1 < 0 ? slider.maxValue : slider.value - 1;
                if(useArrows)
                leftArrow.Flash();
                break;
            case Direction.RIGHT:
                if(clamped)
                    slider.value = (slider.value + 1) == slider.value ? slider.value : slider.value + 1;
                else
                    slider.value = (slider.value + 1) % (slider.maxValue+1);
                if(useArrows)
                rightArrow.Flash();
                break;
        }

        // The sound plays only when the value really moved, e.g. not when a clamped left press is
        // already at 0.
        if (slider.value != preValue)
            PlayInteractionSound();
    }
    public void MoveLeft()
    {
        HorizontalAction(Direction.LEFT, false);
    }
    public void MoveRight()
    {
        HorizontalAction(Direction.RIGHT, false);
    }

    /// <summary>
    /// Same forward wrap as unclamped right, but without arrow flash or sound.
    /// </summary>
    public void HorizontalActionLoopable()
    {
        if (!editable)
            return;

        float value = (slider.value + 1) % (slider.maxValue + 1);
        slider.value = value;
    }

    /// <summary>
    /// Right click steps forward, left click back, and a call without pointer data steps forward;
    /// every step wraps.
    /// </summary>
    public override void SelectAction(PointerEventData eventData)
    {
        if(eventData == null)
        {
            HorizontalAction(Direction.RIGHT, false);
            return;
        }

        if(eventData.button == PointerEventData.InputButton.Right)
            HorizontalAction(Direction.RIGHT, false);
        else if(eventData.button == PointerEventData.InputButton.Left)
            HorizontalAction(Direction.LEFT, false);
    }
}
