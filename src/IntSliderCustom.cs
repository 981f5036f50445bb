using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Slider whose position is an index into choices; the shown value is choices[index].
/// </summary>
public class IntSliderCustom : SliderCustom
{
    [Header("Int Slider")]
    [SerializeField]
    int var = 0;
    public int Variable { get => var; set => var = value; }

    [SerializeField]
    List<int> choices = new List<int>(); //When setting this from the UI, set it in order from smallest to largest number.

    public System.Action<int> OnValueChanged;

    public override void Initialize()
    {
        base.Initialize();

        // Indices run from zero to Count minus one; an empty list gives a max of minus one.
        slider.maxValue = choices.Count-1;
    }

    public void SetupDefaultVar(int defaultVar)
    {
        if (!initialized)
            Initialize();

        var = defaultVar;
        SetupSlider();
        UpdateButtonText();
    }

    protected override void SetupSlider()
    {
        //If value is custom made, we add it to the list and sort it
        if (choices.Contains(var))
        {
            int index = choices.IndexOf(var);

            slider.value = index;
        }
        else
        {
            choices.Add(var);
            choices.Sort();
            slider.maxValue = choices.Count - 1;

            slider.value = choices.IndexOf(var);
        }
    }

    public override void ChangeValue()
    {
        // Assumes slider.value is a whole index within choices.
        this.var = choices[(int)slider.value];
        OnValueChanged?.Invoke(var);
        base.ChangeValue();
    }

    protected override void UpdateButtonText()
    {
        text.text = var.ToString();
    }
}
