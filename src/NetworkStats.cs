using UnityEngine;

/// <summary>
/// Overlay with the network statistics, hidden and shown by the debug hotkeys.
/// </summary>
public class NetworkStats : MonoBehaviour
{
    [SerializeField]
    private GameObject statsUI;

    public void ToggleStatsUI()
    {
        statsUI.SetActive(!statsUI.activeSelf);
    }
}
