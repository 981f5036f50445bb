/*
 * Fades a corner info panel in or out through its CanvasGroupAlphaAnimator in response to static
 * events. The in-game network menu shows it in ONLINE state and hides it in LOCAL, and Bolt
 * reaching an online server or a match hides it; other states leave it unchanged. Subscriptions
 * made in Start are removed on destroy.
 */
using UnityEngine;

public class CornerInfoDisplay : MonoBehaviour {

    [SerializeField]
    private CanvasGroupAlphaAnimator canvasGroup;

    void Start() {
        IngameNetworkMenu.OnMenuStateChanged += OnIngameMenuStateChanged;
        InitBolt.OnInitBoltStateChanged += OnInitBoltStateChanged;
    }

    private void OnDestroy() {
        IngameNetworkMenu.OnMenuStateChanged -= OnIngameMenuStateChanged;
        InitBolt.OnInitBoltStateChanged -= OnInitBoltStateChanged;
    }

    private void OnInitBoltStateChanged(InitBolt.InitBoltState state) {
        switch (state) {
            case InitBolt.InitBoltState.OnRunningOnlineServer:
            case InitBolt.InitBoltState.OnEnterMatch:
                canvasGroup.Toggle(false);
                break;
        }
    }
    
    private void OnIngameMenuStateChanged(IngameNetworkMenu.MenuState menuState) {
        switch (menuState) {
            case IngameNetworkMenu.MenuState.LOCAL:
                canvasGroup.Toggle(false);
                break;
            case IngameNetworkMenu.MenuState.ONLINE:
                canvasGroup.Toggle(true);
                break;
        }
    }
}
