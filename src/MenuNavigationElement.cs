/*
 * Turns a press on the sibling MenuButtonCustom into an OnNewMenuTabSelected event carrying the
 * configured nextMenuTab, which may be null. The handler is added on enable and removed on
 * disable.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MenuButtonCustom))]
public class MenuNavigationElement : MonoBehaviour
{
    private MenuButtonCustom menuButton;

    public Action<MenuTab> OnNewMenuTabSelected;

    [SerializeField] private MenuTab nextMenuTab = null;

    private void OnEnable()
    {
        CheckAndFindMenuButton();

        menuButton.OnButtonPressed += Proceed;
    }

    private void CheckAndFindMenuButton()
    {
        if (menuButton == null)
        {
            menuButton = GetComponent<MenuButtonCustom>();
        }
    }

    private void OnDisable()
    {
        if (menuButton != null)
        {
            menuButton.OnButtonPressed -= Proceed;
        }
    }

    private void Proceed()
    {
        OnNewMenuTabSelected?.Invoke(nextMenuTab);
    }
}
