/*
 * Switches the lobby between three layouts: the main lobby, the win lobby, or everything hidden.
 * Each layout is a set of active flags for the arena, the default lobby, the win-lobby objects and
 * the shared leave controls. It starts as the default lobby and listens for Bolt state changes,
 * returning to the main lobby on the lower states.
 */
using UnityEngine;

public class LobbyBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject defaultLobby;

    [SerializeField]
    private GameObject winLobbyFunctionality;

    [SerializeField]
    private CommonLobbyFunctionality commonLobbyFunctionality;

    [SerializeField]
    private GameObject arena;

    private void Start()
    {
        //Initializes as default lobby
        defaultLobby.SetActive(true);
        winLobbyFunctionality.SetActive(false);
        
        commonLobbyFunctionality.Toggle(true);

        InitBolt.OnBoltStateChanged += OnBoltStateChanged;
    }

    private void OnDestroy()
    {
        InitBolt.OnBoltStateChanged -= OnBoltStateChanged;
    }
    
    private void OnBoltStateChanged(InitBolt.BoltState newBoltState)
    {
        // The cast to uint covers the enum values 0, 1 and 2; any higher state leaves the lobby as
        // it is.
        if ((uint)newBoltState <= 2u)
        {
            SetLobbyType(Theme.MAINLOBBY);
        }
    }

    public void ResetLobbyType()
    {
        // This is the same layout as the default case of SetLobbyType: everything hidden.
        SetActive(false, false, false);
    }

    public void SetLobbyType(Theme theme)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
        {
            Debug.Log("SetLobbyType: " + theme);
        }

        switch (theme)
        {
            case Theme.MAINLOBBY:
                SetActive(true, true, false);
                break;

            case Theme.WINLOBBY:
                SetActive(true, false, true);
                break;

            default:
                SetActive(false, false, false);
                break;
        }
    }

    /// <summary>
    /// The shared controls always follow the arena's flag. For example, WINLOBBY gives (true,
    /// false, true), so the arena, the win objects and the controls are on and the default lobby is
    /// off.
    /// </summary>
    private void SetActive(bool lobbyActive, bool defaultActive, bool winActive)
    {
        arena.SetActive(lobbyActive);
        defaultLobby.SetActive(defaultActive);
        winLobbyFunctionality.SetActive(winActive);
        commonLobbyFunctionality.Toggle(lobbyActive);
    }
}
