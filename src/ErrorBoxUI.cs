using Tanknarok.Localization;
using UnityEngine;

/// <summary>
/// Shows an error in a box, a title and a message, for displayTime seconds. A newer error
/// replaces the one shown.
/// </summary>
public class ErrorBoxUI : MonoBehaviour
{
    public enum Error
    {
        RICH_PRESENCE_NOT_IN_LOBBY,
        CONNECTION_TO_SERVER_LOST,
        KICKED_BY_SERVER_FORCED,
        KICKED_BY_SERVER_TIMEOUT,
        CONTROLLER_DISCONNECTED
    }

    [SerializeField] private GameObject box;
    [SerializeField] private LocalizedText titleText;
    [SerializeField] private LocalizedText messageText;
    [SerializeField] private float displayTime = 5f;

    public void Show(Error error)
    {
        Show(error, Players.NONE);
    }

    /// <summary>
    /// A player other than NONE is put in front of the message, as in "PLAYER2" + message.
    /// </summary>
    public void Show(Error error, Players player)
    {
        // Shown first: the texts refresh their key when enabled, which would drop the player.
        box.SetActive(true);
        switch (error)
        {
            case Error.RICH_PRESENCE_NOT_IN_LOBBY:
                SetTexts(LocalizationKey.network_error_friendjoin, LocalizationKey.network_error_unabletojoinfriend, player);
                break;
            case Error.CONNECTION_TO_SERVER_LOST:
                SetTexts(LocalizationKey.network_error_disconnected, LocalizationKey.network_error_connectiontoserverlost, player);
                break;
            case Error.KICKED_BY_SERVER_FORCED:
                SetTexts(LocalizationKey.network_error_kicked, LocalizationKey.network_error_kickedbyserverforced, player);
                break;
            case Error.KICKED_BY_SERVER_TIMEOUT:
                SetTexts(LocalizationKey.network_error_kicked, LocalizationKey.network_error_kickedbyservertimeout, player);
                break;
            case Error.CONTROLLER_DISCONNECTED:
                SetTexts(LocalizationKey.error_controller_disconnected, LocalizationKey.error_controllerDisconnectMessage, player);
                break;
        }

        CancelInvoke(nameof(Hide));
        Invoke(nameof(Hide), displayTime);
    }

    private void SetTexts(LocalizationKey title, LocalizationKey message, Players player)
    {
        titleText.SetLocalizationKey(title);
        messageText.SetLocalizationKey(message, player);
    }

    private void Hide()
    {
        box.SetActive(false);
    }
}
