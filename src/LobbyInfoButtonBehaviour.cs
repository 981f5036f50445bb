using UnityEngine;

/// <summary>
/// The lobby's info buttons, shown while the lobby's common functionality is on.
/// </summary>
public class LobbyInfoButtonBehaviour : MonoBehaviour
{
    [SerializeField] private GameObject buttons;

    public void Toggle(bool value)
    {
        buttons.SetActive(value);
    }
}
