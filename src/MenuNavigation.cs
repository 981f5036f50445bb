/*
 * Drives the options menu from Rewired input. Start caches the players, closes the menu and
 * subscribes to quit, init-state and home-button events, and input is ignored until the init state
 * reaches STARTED. Each Update first handles open, close and back, then routes directional and
 * select input from the controlling player to the current MenuTab. Tabs hand over through their
 * OnNavigateNext event, and a stack of visited tabs lets back return to the previous tab, while
 * backing out of the first tab closes the menu. The static menuState and OnToggleMenu are shared
 * with other code, and OnToggleMenu fires true on open and false on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(OptionsMenu))]
public class MenuNavigation : MonoBehaviour
{
    /// <summary>
    /// Fetched in Start; OpenMenu calls its OpenMenu before showing the tab.
    /// </summary>
    private OptionsMenu optionsMenu;

    /// <summary>
    /// Raised with true after opening and false at the end of every CloseMenu, including the one in
    /// Start.
    /// </summary>
    public static Action<bool> OnToggleMenu;

    #region MenuControl

    /// <summary>
    /// Indexed by Rewired player id and filled once in Start.
    /// </summary>
    private List<Player> rewiredPlayers = new List<Player>();

    /// <summary>
    /// Only this player's input drives navigation, back and close. Opening sets it to the player
    /// who pressed open, or to 0 for the home button.
    /// </summary>
    [SerializeField] private int playerControllingMenu = 0;

    [SerializeField] private MenuTab startTab = null;

    /// <summary>
    /// Null while the menu is closed.
    /// </summary>
    private MenuTab currentTab = null;

    //this is merely to group all the elements together
    [SerializeField] private GameObject menuParent;

    /// <summary>
    /// Static, so other code can read whether the menu is open.
    /// </summary>
    public static MenuState menuState { get; set; }

    /// <summary>
    /// Seconds left before another axis step is allowed. It counts down with unscaled time, so a
    /// time scale of zero does not freeze it.
    /// </summary>
    private float axisTimer;
    /// <summary>
    /// At 0.2 s, a held stick steps at most about five times per second.
    /// </summary>
    private float axisDelay = .2f;
    /// <summary>
    /// Stays false until the init state reaches STARTED, so Update ignores all input before then.
    /// </summary>
    private bool active;

    #endregion

    #region MenuSetup

    private void Start()
    {
        SetupMenuControl();

        optionsMenu = GetComponent<OptionsMenu>();

        // The menu starts hidden with empty history; this also fires OnToggleMenu(false).
        CloseMenu();

        OptionsMenu.OnQuitToLobby += CloseMenu;
        GameInitializer.OnInitStateChanged += ActivateMenuInteraction;
        // The home button opens the menu for player 0, and only if it is closed.
        PlatformCallbackHandler.OnHomeButtonPressed += OpenMenu;
    }

    private void ActivateMenuInteraction(GameInitializer.InitState initState)
    {
        // Other states are ignored, and nothing here sets active back to false.
        if (initState == GameInitializer.InitState.STARTED)
        {
            active = true;
        }
    }

    private void OnDestroy()
    {
        OptionsMenu.OnQuitToLobby -= CloseMenu;
        GameInitializer.OnInitStateChanged -= ActivateMenuInteraction;
        PlatformCallbackHandler.OnHomeButtonPressed -= OpenMenu;
    }

    private void SetupMenuControl()
    {
        rewiredPlayers.Clear();

        for (int i = 0; i < ReInput.players.playerCount; i++)
        {
            rewiredPlayers.Add(ReInput.players.GetPlayer(i));
        }
    }

    /// <summary>
    /// The top is the current tab and the bottom is the first tab shown since opening.
    /// </summary>
    [SerializeField] private Stack<MenuTab> navigationHistory = new Stack<MenuTab>();

    private Action<Theme, string> OnLevelFinishLoading;

    private void OnEnable()
    {
        // The delegate is created once and kept, so OnDisable removes the same instance; a fresh
        // lambda would not unsubscribe.
        if (OnLevelFinishLoading == null)
        {
            // Finishing a level load closes the menu; the theme and level are ignored.
            OnLevelFinishLoading = (Theme theme, string level) => { CloseMenu(); };
        }

        LevelManager.OnLevelFinishLoading += OnLevelFinishLoading;
    }

    private void OnDisable()
    {
        LevelManager.OnLevelFinishLoading -= OnLevelFinishLoading;
    }

    #endregion

    private void Update()
    {
        if (!active)
        {
            return;
        }

        if (axisTimer > 0)
        {
            axisTimer -= Time.unscaledDeltaTime;
        }

        // Open and close run before navigation, so a close in this frame leaves menuState CLOSED
        // and no navigation follows.
        OpenCloseMenu();

        NavigateInOpenMenu();
    }

    private void OpenCloseMenu()
    {
        // Returns early so a close and a back are not both handled in one frame.
        if (menuState == MenuState.OPEN && CheckButtonInput(RewiredInputStrings.menuClose, playerControllingMenu))
        {
            CloseMenu();
            return;
        }

        if (menuState == MenuState.OPEN && CheckButtonInput(RewiredInputStrings.menuBack, playerControllingMenu))
        {
            NavigateBackwardsInHistory();
        }

        // Any player can open the menu. If several press in one frame, the lowest index wins,
        // because the state is OPEN for the rest of the loop.
        for (int i = 0; i < ReInput.players.playerCount; i++)
        {
            if (menuState == MenuState.CLOSED && rewiredPlayers[i].GetButtonDown(RewiredInputStrings.generalOpenMenu))
            {
                OpenMenu(i);
            }
        }
    }

    private void NavigateInOpenMenu()
    {
        if (menuState == MenuState.OPEN)
        {
            // An axis past 0.5 takes priority over the buttons. Axis steps are rate limited by
            // axisTimer, while buttons act on every press; positive vertical moves UP.
            if (axisTimer <= 0 && CheckAxisInputPositive(RewiredInputStrings.menuVertical, playerControllingMenu))
            {
                currentTab.FindSelectable(Direction.UP);
                TriggerAxisDelay();
            }
            else if (axisTimer <= 0 && CheckAxisInputNegative(RewiredInputStrings.menuVertical, playerControllingMenu))
            {
                currentTab.FindSelectable(Direction.DOWN);
                TriggerAxisDelay();
            }
            else
            {
                if (CheckButtonInput(RewiredInputStrings.menuUp, playerControllingMenu))
                {
                    currentTab.FindSelectable(Direction.UP);
                }
                else if (CheckButtonInput(RewiredInputStrings.menuDown, playerControllingMenu))
                {
                    currentTab.FindSelectable(Direction.DOWN);
                }
            }

            // Horizontal input is checked separately from vertical, so one frame can step in both
            // directions.
            if (axisTimer <= 0 && CheckAxisInputNegative(RewiredInputStrings.menuHorizontal, playerControllingMenu))
            {
                currentTab.HorizontalAction(Direction.LEFT);
                TriggerAxisDelay();
            }
            else if (axisTimer <= 0 && CheckAxisInputPositive(RewiredInputStrings.menuHorizontal, playerControllingMenu))
            {
                currentTab.HorizontalAction(Direction.RIGHT);
                TriggerAxisDelay();
            }
            else
            {
                if (CheckButtonInput(RewiredInputStrings.menuLeft, playerControllingMenu))
                {
                    currentTab.HorizontalAction(Direction.LEFT);
                }
                else if (CheckButtonInput(RewiredInputStrings.menuRight, playerControllingMenu))
                {
                    currentTab.HorizontalAction(Direction.RIGHT);
                }
            }

            if (CheckButtonInput(RewiredInputStrings.menuSelect, playerControllingMenu))
            {
                // Controller input has no pointer event, so null is passed.
                currentTab.SelectAction(null);
            }
        }
    }

    #region InputRelay

    /// <summary>
    /// True only on the frame the button goes down, and only when i is the controlling player.
    /// </summary>
    private bool CheckButtonInput(string button, int i)
    {
        if (playerControllingMenu == i && rewiredPlayers[i].GetButtonDown(button))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The threshold is 0.5: a reading of 0.6 counts, 0.4 does not.
    /// </summary>
    private bool CheckAxisInputPositive(string axis, int i)
    {
        if (playerControllingMenu == i && rewiredPlayers[i].GetAxis(axis) > 0.5f)
        {
            return true;
        }

        return false;
    }

    private bool CheckAxisInputNegative(string axis, int i)
    {
        if (playerControllingMenu == i && rewiredPlayers[i].GetAxis(axis) < -0.5f)
        {
            return true;
        }

        return false;
    }

    private void TriggerAxisDelay()
    {
        // Restarts the full delay rather than adding to what remains.
        axisTimer = axisDelay;
    }

    #endregion

    #region Navigators

    private void OpenMenu(int playerID)
    {
        optionsMenu.OpenMenu();

        menuParent.SetActive(true);

        menuState = MenuState.OPEN;

        playerControllingMenu = playerID;

        // No old tab is given; the start tab is selected and pushed onto the history.
        SelectNewTab(startTab);

        OnToggleMenu?.Invoke(true);
    }

    private void OpenMenu()
    {
        if (menuState == MenuState.CLOSED)
        {
            OpenMenu(0);
        }
    }

    /// <summary>
    /// Also runs when already closed: with no current tab it only hides, resets the state and
    /// clears the history.
    /// </summary>
    private void CloseMenu()
    {
        if (currentTab != null)
        {
            currentTab.Deselect();
            currentTab.OnNavigateNext -= NavigateNext;
            currentTab = null;
        }

        menuParent.SetActive(false);

        menuState = MenuState.CLOSED;

        navigationHistory.Clear();

        // Lets the start tab forget a remembered selection.
        startTab.ResetTab();

        OnToggleMenu?.Invoke(false);
    }

    #endregion

    #region NavigationHistory

    /// <summary>
    /// The old tab is deselected and unsubscribed so it no longer routes NavigateNext. A null new
    /// tab closes the menu instead.
    /// </summary>
    private void SelectNewTab(MenuTab newTab, MenuTab oldTab = null)
    {
        if (oldTab != null)
        {
            oldTab.Deselect();

            oldTab.OnNavigateNext -= NavigateNext;
        }

        if (newTab == null)
        {
            currentTab = null;

            CloseMenu();
        }
        else
        {
            newTab.Select();

            // Removed first, so a tab is never subscribed twice.
            newTab.OnNavigateNext -= NavigateNext;
            newTab.OnNavigateNext += NavigateNext;

            currentTab = newTab;

            AddToNavigationHistory(newTab);
        }
    }

    /// <summary>
    /// Revisiting a tab already in the stack pops down to and including it, then pushes it again.
    /// For example, [A,B,C] with C on top, selecting B gives [A,B].
    /// </summary>
    private void AddToNavigationHistory(MenuTab newTab)
    {
        if (navigationHistory.Contains(newTab))
        {
            MenuTab old = null;

            do
            {
                old = navigationHistory.Pop();
            } while (old != newTab);
        }

        navigationHistory.Push(newTab);
    }

    /// <summary>
    /// Handler for the current tab's OnNavigateNext.
    /// </summary>
    private void NavigateNext(MenuTab newTab)
    {
        SelectNewTab(newTab, currentTab);
    }

    /// <summary>
    /// With two or more entries, pops the current tab and reselects the one beneath. With one
    /// entry, pops it and closes via a null new tab.
    /// </summary>
    private void NavigateBackwardsInHistory()
    {
        if (navigationHistory.Count > 1)
        {
            MenuTab old = navigationHistory.Pop();

            SelectNewTab(navigationHistory.Peek(), old);
        }
        else
        {
            SelectNewTab(null, navigationHistory.Pop());
        }
    }

    #endregion

    public enum MenuState
    {
        CLOSED,
        OPEN
    }
}
