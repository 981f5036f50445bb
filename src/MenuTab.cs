/*
 * Handles one menu page: it shows or hides its menu object, tracks which SelectableCustom child is
 * selected, and forwards directional, horizontal and select actions to it. On the first Select it
 * wires the menu's direct children that have a MenuNavigationElement to pass their target tab
 * through OnNavigateNext. It also subscribes to every SelectableCustom's OnSelected so only one
 * stays selected. rememberSelected decides whether the last selection survives hiding the tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuTab : MonoBehaviour
{
    /// <summary>
    /// Empty until Initialize, so OnDestroy has nothing to unsubscribe before the first Select.
    /// </summary>
    private SelectableCustom[] selectables = new SelectableCustom[0];
    private List<MenuNavigationElement> menuNavigators = new List<MenuNavigationElement>();

    [Header("Settings")]
    [SerializeField] private GameObject menu = null;
    private SelectableCustom currentlySelected = null;

    [Header("Audio")]
    [SerializeField, EventRef] private string selectSnd = null;

    private bool tabInitialized;

    public Action<MenuTab> OnNavigateNext;

    [SerializeField] private bool rememberSelected = false;

    private void OnDisable()
    {
        Deselect();
    }

    private void Initialize()
    {
        MenuNavigationElement navigationElement = null;

        // Only direct children of menu are scanned, while selectables come from every descendant
        // of this component.
        foreach (Transform child in menu.transform)
        {
            navigationElement = child.gameObject.GetComponent<MenuNavigationElement>();

            if (navigationElement != null)
            {
                menuNavigators.Add(navigationElement);
            }
        }

        foreach (MenuNavigationElement element in menuNavigators)
        {
            element.OnNewMenuTabSelected += NavigateNext;
        }

        selectables = GetComponentsInChildren<SelectableCustom>();

        foreach (SelectableCustom selectable in selectables)
        {
            selectable.OnSelected += OnSelected;
        }

        tabInitialized = true;
    }

    private void OnDestroy()
    {
        foreach (SelectableCustom selectable in selectables)
        {
            selectable.OnSelected -= OnSelected;
        }
    }

    public void ResetTab()
    {
        // Clears the remembered selection only when rememberSelected is on; otherwise
        // SelectFirstMenuElement ignores it anyway.
        if (rememberSelected)
        {
            currentlySelected = null;
        }
    }

    public void NavigateNext(MenuTab newMenuTab)
    {
        OnNavigateNext?.Invoke(newMenuTab);
    }

    public void Select()
    {
        menu.SetActive(true);

        // The menu is activated first because GetComponentsInChildren without arguments skips
        // inactive objects.
        if (!tabInitialized)
        {
            Initialize();
        }

        SelectFirstMenuElement();

        RuntimeManager.PlayOneShot(selectSnd);
    }

    public void OnSelected(SelectableCustom selectable)
    {
        // Reselecting the same element does not deselect it.
        if (currentlySelected != null && selectable != currentlySelected)
        {
            currentlySelected.Deselect();
        }

        currentlySelected = selectable;
    }

    private void SelectFirstMenuElement()
    {
        if (currentlySelected != null && rememberSelected)
        {
            currentlySelected.Select();
        }
        else
        {
            // Picks the first Editable selectable in hierarchy order. If none is editable, nothing
            // is selected and currentlySelected keeps its old value.
            foreach (SelectableCustom selectable in selectables)
            {
                if (selectable.Editable)
                {
                    selectable.Select();
                    currentlySelected = selectable;
                    return;
                }
            }
        }
    }

    public void Deselect()
    {
        // With rememberSelected, the element stays selected so the next Select can restore it.
        if (currentlySelected != null && !rememberSelected)
        {
            currentlySelected.Deselect();
        }

        menu.SetActive(false);
    }

    public void FindSelectable(Direction dir)
    {
        // Null when nothing is selected or no neighbour lies that way, and then the selection
        // stays put.
        SelectableCustom sel = currentlySelected?.FindSelectable(dir);

        if (sel != null)
        {
            if (currentlySelected != null)
            {
                currentlySelected.Deselect();
            }

            currentlySelected = sel;
            currentlySelected.Select();
        }
    }

    public void HorizontalAction(Direction dir)
    {
        // The move happens first, so HorizontalAction goes to the newly selected element.
        if (currentlySelected.UsesHorizontalSelectables)
        {
            FindSelectable(dir);
        }

        currentlySelected.HorizontalAction(dir, true);
    }

    public void SelectAction(PointerEventData eventData)
    {
        currentlySelected.SelectAction(eventData);
    }
}
