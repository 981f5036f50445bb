using UnityEngine;

/// <summary>
/// The lobby's info buttons. Each Toggle hides them when shown and shows them when hidden.
/// </summary>
public class LobbyInfoButtonBehaviour : MonoBehaviour
{
    [SerializeField] private GameObject buttons;

    public void Toggle()
    {
        buttons.SetActive(!buttons.activeSelf);
    }
}
