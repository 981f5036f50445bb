/*
 * Translates game, chat, menu and network events into controller map rule set changes.
 * InputManager calls Initialize from its constructor; it subscribes the handlers and applies LOBBY
 * at once. Chat, menu and online start enter overlay rule sets, and their matching end events
 * release them. Any LOBBY or PLAYING request that arrives meanwhile is held and applied on
 * release.
 */
using Tanknarok.Chat;
public class InputManagerStateListener
{
    public void Initialize()
    {
        ManualChat.OnStartTyping += OnStartingTextChat;
        ManualChat.OnEndTyping += OnEndTextChat;
        MenuNavigation.OnToggleMenu += OnToggleMenu;

        GameManager.OnGameStateChanged += OnGameStateChanged;
    
        InitBolt.OnInitializerStateChanged += OnInitializerStateChanged;
        InitBolt.OnBoltStateChanged += OnBoltStateChanged;
        InitBolt.OnConnectionStateChanged += OnConnectionStateChanged;

        SetRuleSet(InputManagerControlMapEnabler.RuleSets.LOBBY);
    }

    /// <summary>
    /// Removes every handler that Initialize added.
    /// </summary>
    private void OnDestroy()
    {
        ManualChat.OnStartTyping -= OnStartingTextChat;
        ManualChat.OnEndTyping -= OnEndTextChat;
        MenuNavigation.OnToggleMenu -= OnToggleMenu;

        GameManager.OnGameStateChanged -= OnGameStateChanged;

        InitBolt.OnInitializerStateChanged -= OnInitializerStateChanged;
        InitBolt.OnBoltStateChanged -= OnBoltStateChanged;
        InitBolt.OnConnectionStateChanged -= OnConnectionStateChanged;
    }

    private void OnStartingTextChat()
    {
        SetRuleSet(InputManagerControlMapEnabler.RuleSets.TEXT_CHAT);
    }

    private void OnEndTextChat()
    {
        EndIgnoreState(InputManagerControlMapEnabler.RuleSets.TEXT_CHAT);
    }

    private void OnToggleMenu(bool value)
    {
        if (value)
        {
            OnOpenMenu();
        }
        else
        {
            OnCloseMenu();
        }
    }

    private void OnOpenMenu()
    {
        SetRuleSet(InputManagerControlMapEnabler.RuleSets.IN_MENU);
    }

    private void OnCloseMenu()
    {
        EndIgnoreState(InputManagerControlMapEnabler.RuleSets.IN_MENU);
    }

    /// <summary>
    /// Game states other than LOBBY and PLAYING leave the rule set unchanged.
    /// </summary>
    private void OnGameStateChanged(GameState gameState)
    {
        switch (gameState)
        {
            case GameState.LOBBY:
                SetRuleSet(InputManagerControlMapEnabler.RuleSets.LOBBY);
                break;
            case GameState.PLAYING:
                SetRuleSet(InputManagerControlMapEnabler.RuleSets.PLAYING);
                break;
        }
    }

    private void OnInitializerStateChanged(InitBolt.InitializerState boltInitState)
    {
        if (boltInitState == InitBolt.InitializerState.Started)
        {
            // Releases the hold only if ONLINE_SEARCH is still current; e.g. a LOBBY request from
            // CONNECTED during the search is stored and applied here.
            EndIgnoreState(InputManagerControlMapEnabler.RuleSets.ONLINE_SEARCH);
        }
    }

    private void OnConnectionStateChanged(InitBolt.ConnectionState connectionState)
    {
        if (connectionState == InitBolt.ConnectionState.CONNECTED)
        {
            SetRuleSet(InputManagerControlMapEnabler.RuleSets.LOBBY);
        }
    }

    private void OnBoltStateChanged(InitBolt.BoltState boltState)
    {
        // Any of these three start modes enters ONLINE_SEARCH, holding further changes until the
        // initializer reports Started.
        if (boltState == InitBolt.BoltState.StartingOnlineServer ||
            boltState == InitBolt.BoltState.StartingClient ||
            boltState == InitBolt.BoltState.StartingSinglePlayer)
        {
            SetRuleSet(InputManagerControlMapEnabler.RuleSets.ONLINE_SEARCH);
        }
    }

    private void SetRuleSet(InputManagerControlMapEnabler.RuleSets ruleSet)
    {
        InputManagerControlMapEnabler.SetNewControllerMapRuleSet(ruleSet);
    }

    private void EndIgnoreState(InputManagerControlMapEnabler.RuleSets ruleSet)
    {
        InputManagerControlMapEnabler.EndIgnoreState(ruleSet);
    }
}
