/*
 * Slider whose positions index a string list: position i selects choices[i], stored as var and
 * raised through OnValueChanged. The value is shown as localized uppercase text, or the raw string
 * when no translation is found. SetupChoices and SetupDefaultVar set the list and selection, and
 * Deselect can raise OnSelectAction with the current string.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tanknarok.Localization;
using System;

public class StringSliderCustom : SliderCustom
{
    [Header("String Slider")]
    [SerializeField] private string var = "";
    [SerializeField] private bool triggerOnDeselect = true;
    [SerializeField] private bool updateButtonText = true;

    public Action<string> OnValueChanged;
    public Action<string> OnSelectAction;

    [SerializeField] private List<string> choices = new List<string>();
    public List<string> Choices { get { return choices; } }

    public string Variable
    {
        get
        {
            return var;
        }
        set
        {
            var = value;
        }
    }

    public void Start()
    {
        base.Initialize();
    }

    public override void Deselect()
    {
        base.Deselect();

        if (triggerOnDeselect)
            OnSelectAction?.Invoke(var);
    }

    private void OnEnable()
    {
        if (!initialized)
            base.Initialize();
        UpdateButtonText();
    }

    public void SetupDefaultVar(string defaultVar)
    {
        if (!initialized)
            base.Initialize();

        var = defaultVar;
        SetupSlider();
        UpdateButtonText();
    }

    /// <summary>
    /// "undefined" selects the first choice, so the list must then hold at least one entry or
    /// choices[0] throws.
    /// </summary>
    public void SetupChoices(List<string> choices, string defaultVar = "undefined")
    {
        if (!initialized)
            base.Initialize();

        this.choices = choices;
        if (defaultVar == "undefined")
            var = choices[0];
        else
            var = defaultVar;
        SetupSlider();
        UpdateButtonText();
    }

    public override void Initialize()
    {
        base.Initialize();
        SetupSlider();

        UpdateButtonText();
    }

    /// <summary>
    /// Setting maxValue can clamp the slider and fire ChangeValue, which overwrites var; saving and
    /// restoring it keeps the requested default. With four choices the range is 0 to 3; a var not
    /// in the list leaves the position unchanged.
    /// </summary>
    protected override void SetupSlider()
    {
        string temp = var;
        slider.maxValue = choices.Count - 1;
        var = temp;
        if (choices.Contains(var))
            slider.value = choices.IndexOf(var);
    }

    public override void ChangeValue()
    {
        var = choices[(int)slider.value];

        OnValueChanged?.Invoke(var);

        base.ChangeValue();
    }

    public int SliderValue
    {
        get { return (int)slider.value; }
    }

    /// <summary>
    /// An empty var leaves the text as is; otherwise var is used as the localization key.
    /// </summary>
    protected override void UpdateButtonText()
    {
        if (!updateButtonText || var == "")
            return;

        string newText = "";
        if (Localize.GetLocalizedText(var, out newText))
        {
            text.text = newText.ToUpper();
        }
        else
        {
            text.text = var;
        }
    }
}
