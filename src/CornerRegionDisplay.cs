/*
 * Shows or hides a region label's canvas group as the online menu and the Bolt connection flow
 * change state, and passes it the region being used. Handlers are added to static events in
 * Initialize and removed in OnDestroy.
 */
using UnityEngine;

public class CornerRegionDisplay : RegionDisplay
{
    protected override void Initialize()
    {
        base.Initialize();

        // These events are static, so they keep a reference to this object until OnDestroy removes
        // the same three handlers; without that, a destroyed display would still be called.
        IngameNetworkMenu.OnMenuStateChanged += OnIngameMenuStateChanged;
        GameManager.OnGameStateChanged += OnGameStateChanged;
        InitBolt.OnInitBoltStateChanged += OnInitBoltStateChanged;
    }


    private void OnDestroy()
    {
        IngameNetworkMenu.OnMenuStateChanged -= OnIngameMenuStateChanged;
        GameManager.OnGameStateChanged -= OnGameStateChanged;
        InitBolt.OnInitBoltStateChanged -= OnInitBoltStateChanged;
    }

    private void OnInitBoltStateChanged(InitBolt.InitBoltState state)
    {
        switch (state)
        {
            // Starting a server and quick join report bestRegion, while both ID-join states report
            // regionCode.
            case InitBolt.InitBoltState.OnStartingOnlineServer:
            case InitBolt.InitBoltState.OnEnterQuickJoin:
                OnRegionChanged(InitBolt.bestRegion);
                break;

            case InitBolt.InitBoltState.OnEnterIDJoin:
            case InitBolt.InitBoltState.OnAttemptingIDJoin:
                OnRegionChanged(InitBolt.regionCode);
                break;

            // Once a server is running or a match is entered, the label is hidden.
            case InitBolt.InitBoltState.OnRunningOnlineServer:
                canvasGroup.Toggle(false, false);
                break;

            case InitBolt.InitBoltState.OnEnterMatch:
                canvasGroup.Toggle(false, false);
                break;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    private void OnGameStateChanged(GameState gameState)
    {
        switch (gameState)
        {
            case GameState.LOBBY:
                break;
            case GameState.PLAYING:
                break;
            case GameState.LEVELTRANSITION:
                break;
            case GameState.MENU:
                break;
            case GameState.GAMEOVER:
                break;
        }
    }

    private void OnIngameMenuStateChanged(IngameNetworkMenu.MenuState menuState)
    {
        switch (menuState)
        {
            // The online menu shows the label and the local menu hides it. NONE and EMPTY leave
            // the current visibility unchanged.
            case IngameNetworkMenu.MenuState.ONLINE:
                canvasGroup.Toggle(true, false);
                break;
            case IngameNetworkMenu.MenuState.LOCAL:
                canvasGroup.Toggle(false, false);
                break;
            case IngameNetworkMenu.MenuState.NONE:
            case IngameNetworkMenu.MenuState.EMPTY:
                break;
        }
    }
}
