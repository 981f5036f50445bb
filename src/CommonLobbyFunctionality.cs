using UnityEngine;

/// <summary>
/// Describes the functionality that allows the player to leave the game
/// Should be the same across all lobby types
/// </summary>
public class CommonLobbyFunctionality : MonoBehaviour
{
    [SerializeField]
    private LobbyInfoButtonBehaviour infoButtons;
    [SerializeField]
    private GameObject functionality;

    public void Toggle(bool value)
    {
        infoButtons.Toggle(value);
        functionality.SetActive(value);
    }
}
