/*
 * Each time the object is enabled, sets the status text to the server, client or single-player
 * localization key, chosen by the current Bolt network role.
 */
using UnityEngine;
using Tanknarok.Localization;

public class ServerClientStatus : MonoBehaviour
{
    [SerializeField] private LocalizedText statusText;
    private LocalizationKey serverKey = LocalizationKey.misc_server;
    private LocalizationKey clientKey = LocalizationKey.misc_client;
    private LocalizationKey singlePlayer = LocalizationKey.misc_singleplayer;

    private void OnEnable()
    {
        // A single-player session also counts as server, so it is excluded here and handled by the
        // last branch. If no branch matches, the text keeps its previous key.
        if (BoltNetwork.IsServer && !BoltNetwork.IsSinglePlayer)
        {
            statusText.SetLocalizationKey(serverKey.ToString());
        }
        else if (BoltNetwork.IsClient)
        {
            statusText.SetLocalizationKey(clientKey.ToString());
        }
        else if (BoltNetwork.IsServer && BoltNetwork.IsSinglePlayer)
        {
            statusText.SetLocalizationKey(singlePlayer.ToString());
        }
    }
}
