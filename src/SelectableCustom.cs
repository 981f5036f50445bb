/*
 * Base class for the custom menu widgets. It lazily wraps the Unity Selectable on the same object
 * and recolors its labels for highlighted, normal and locked states. It plays FMOD one-shot sounds
 * and forwards pointer enter, exit and press to Select, Deselect and SelectAction. Subclasses fill
 * in SetInteractable, HorizontalAction and SelectAction, and FindSelectable follows Unity
 * navigation to the next usable widget.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using FMODUnity;
using System;

public class SelectableCustom : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler
{
    /// <summary>
    /// Fetched on first use, so subclasses need no setup call before selection or navigation.
    /// </summary>
    Selectable selectable;
    [Header("Color")]
    [SerializeField] protected Color normalColor = Color.white;
    [SerializeField] protected Color highlightColor = Color.white;
    [SerializeField] protected Color unEditableColor = Color.white;

    [SerializeField] private List<TMP_Text> labels = new List<TMP_Text>();

    [SerializeField] private bool useHorizontalSelectables;
    public bool UsesHorizontalSelectables { get { return useHorizontalSelectables; } }

    [EventRef] [SerializeField] private string selectSnd;

    [EventRef] [SerializeField] protected string interactionSnd;


    /// <summary>
    /// Setting it recolors at once: locked labels take unEditableColor even while highlighted, and
    /// unlocking restores normalColor rather than the highlight.
    /// </summary>
    public bool Editable
    {
        get
        {
            return editable;
        }
        set
        {
            editable = value;
            if (!editable)
            {
                SetInteractable(false);
                ColorizeLabels(unEditableColor);
            }
            else
            {
                SetInteractable(true);
                ColorizeLabels(normalColor);
            }
        }
    }
    protected bool editable = true;
    protected virtual void OnEditableStateChanged(bool value) { }

    /// <summary>
    /// Locked widgets ignore selection, so they never get the highlight or the select sound.
    /// </summary>
    public virtual void Select()
    {
        if (!editable)
            return;

        if (selectable == null)
            selectable = GetComponent<Selectable>();

        RuntimeManager.PlayOneShot(selectSnd);
        ColorizeLabels(highlightColor);
        selectable.Select();
    }

    /// <summary>
    /// Returns early when locked, which keeps unEditableColor from being overwritten with
    /// normalColor.
    /// </summary>
    public virtual void Deselect()
    {
        if (!editable)
            return;

        ColorizeLabels(normalColor);
    }

    protected virtual void SetInteractable(bool interactable = true)
    {

    }

    private void ColorizeLabels(Color color)
    {
        foreach (TMP_Text label in labels)
            label.color = color;
    }

    public virtual void HorizontalAction(Direction direction, bool clamped = true)
    {

    }

    public virtual void SelectAction(PointerEventData eventData)
    {

    }

    protected void PlayInteractionSound()
    {
        RuntimeManager.PlayOneShot(interactionSnd);
    }

    /// <summary>
    /// Follows the Selectable's navigation. A locked or inactive neighbour is skipped by searching
    /// again from it in the same direction, e.g. down from A past locked B reaches C; null means
    /// the edge was reached.
    /// </summary>
    public SelectableCustom FindSelectable(Direction dir)
    {
        if(selectable == null)
            selectable = GetComponent<Selectable>();

        Selectable nextSelectable = null;

        switch (dir)
        {
            case Direction.UP:
                nextSelectable = selectable.FindSelectableOnUp();
                break;
            case Direction.DOWN:
                nextSelectable = selectable.FindSelectableOnDown();
                break;
            case Direction.LEFT:
                nextSelectable = selectable.FindSelectableOnLeft();
                break;
            case Direction.RIGHT:
                nextSelectable = selectable.FindSelectableOnRight();
                break;
        }

        if (nextSelectable == null)
            return null;

        SelectableCustom cs = nextSelectable.GetComponent<SelectableCustom>();
        if (!cs.Editable || !nextSelectable.gameObject.activeInHierarchy)
            return cs.FindSelectable(dir);

        return cs;
    }

    /// <summary>
    /// Pointer entry acts like keyboard selection and notifies OnSelected listeners.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        Select();

        OnSelected?.Invoke(this);
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        SelectAction(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Deselect();

        OnDeselected?.Invoke(this);
    }

    public Action<SelectableCustom> OnSelected;
    public Action<SelectableCustom> OnDeselected;

}
