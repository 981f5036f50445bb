/*
 * Plays the interaction sound and raises OnButtonPressed when selected, and deselects itself
 * whenever it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class MenuButtonCustom : SelectableCustom
{
    public System.Action OnButtonPressed;

    void OnDisable()
    {
        Deselect();
    }

    public override void SelectAction(PointerEventData eventData)
    {
        PlayInteractionSound();
        OnButtonPressed?.Invoke();
    }


    public override void Select()
    {
        base.Select();
    }

    public override void Deselect()
    {
        base.Deselect();
    }
}
