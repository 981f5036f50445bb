/*
 * Shows a boolean setting as localized on/off text and flips it on horizontal input or selection,
 * reporting each new value through OnValueChanged.
 */
using Tanknarok.Localization;
using UnityEngine;
using UnityEngine.EventSystems;

public class BoolMenuButtonCustom : SelectableCustom
{
    private bool var;

    [SerializeField]
    private LocalizedText buttonText = null;

    private string localizationKeyOn = LocalizationKey.menu_common_on.ToString();
    private string localizationKeyOff = LocalizationKey.menu_common_off.ToString();

    public System.Action<bool> OnValueChanged;

    public void Initialize()
    {
        UpdateButtonText();
    }

    public void SetupDefaultVar(bool defaultVar)
    {
        var = defaultVar;
        UpdateButtonText();
    }

    public void ToggleBool()
    {
        var = !var;
        UpdateButtonText();
    }

    private void UpdateButtonText()
    {
        // Falls back to the first LocalizedText among the children when none was assigned in the
        // inspector.
        if (buttonText == null)
            buttonText = GetComponentInChildren<LocalizedText>();
        
        if (var)
        {
            buttonText.SetLocalizationKey(localizationKeyOn);
        }
        else
        {
            buttonText.SetLocalizationKey(localizationKeyOff);
        }
        // Runs on every text refresh, including Initialize and SetupDefaultVar, so listeners hear
        // the starting value as well as toggles.
        OnValueChanged?.Invoke(var);
    }

    public override void HorizontalAction(Direction direction, bool clamped = true)
    {
        PlayInteractionSound();
        ToggleBool();
    }

    public override void SelectAction(PointerEventData eventData)
    {
        PlayInteractionSound();
        ToggleBool();
    }
}
