/*
 * Turns connection, timeout, rich-presence and controller events into messages on the ErrorBoxUI
 * component on the same object. Start caches that component and then subscribes to five static
 * events. OnDestroy removes exactly the same five handlers, so the static events stop calling into
 * a destroyed object. Disconnects are resolved first from a custom protocol token and then from
 * the transport-level reason.
 */
using Bolt;
using Bolt.Matchmaking;
using UdpKit;
using UnityEngine;

public class ErrorBoxHandler : MonoBehaviour
{
    ErrorBoxUI errorBox;

    void Start()
    {
        // Cached before subscribing, so every callback below finds the box already set.
        errorBox = GetComponent<ErrorBoxUI>();
        ListenToNetworkErrors();
    }

    void ListenToNetworkErrors()
    {
        Network_ConnectionManager.OnPlayerForceKickedByServer += OnPlayerForceKickedByServer;
        Network_ConnectionManager.OnDisconnection += OnDisconnected;
        Network_TimeoutManager.OnConnectionToServerTimedOut += OnConnectionToServerTimedOut;
        InitBolt.OnRichPresenceDenied += OnRichPresenceDenied;
        InputManager.OnTankControllerDisconnected += OnControllerDisconnected;
    }

    void OnDestroy()
    {
        Network_ConnectionManager.OnPlayerForceKickedByServer -= OnPlayerForceKickedByServer;
        Network_ConnectionManager.OnDisconnection -= OnDisconnected;
        Network_TimeoutManager.OnConnectionToServerTimedOut -= OnConnectionToServerTimedOut;
        InitBolt.OnRichPresenceDenied -= OnRichPresenceDenied;
        InputManager.OnTankControllerDisconnected -= OnControllerDisconnected;
    }

    // Callbacks
    void OnRichPresenceDenied()
    {
        errorBox.Show(ErrorBoxUI.Error.RICH_PRESENCE_NOT_IN_LOBBY);
    }

    void OnConnectionToServerTimedOut()
    {
        errorBox.Show(ErrorBoxUI.Error.CONNECTION_TO_SERVER_LOST);
    }

    void OnPlayerForceKickedByServer()
    {
        errorBox.Show(ErrorBoxUI.Error.KICKED_BY_SERVER_FORCED);
    }

    void OnDisconnected(BoltConnection c)
    {
        // Kept when the token is null or of another type; the switch below has no case for it.
        DisconnectReason reason = DisconnectReason.LOST_CONNECTION_TO_SERVER;
        try
        {
            // A null token casts to null without error; a token of any other type throws here and
            // is caught below, leaving the default reason.
            ProtocolTokens.CustomDisconnectReason token = (ProtocolTokens.CustomDisconnectReason)c.DisconnectToken;
            if (token != null)
            {
                reason = (DisconnectReason)token.reason;
            }
        }
        catch(System.InvalidCastException)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.BOLT))
            {
                Debug.LogError("ConnectionManager: InvalidCastException when getting disconnect token");
            }
        }

        // Host kicks and player timeouts from the token take priority and return, so the transport
        // check below never overrides them.
        switch (reason)
        {
            case DisconnectReason.KICKED_BY_HOST:
                errorBox.Show(ErrorBoxUI.Error.KICKED_BY_SERVER_FORCED);
                return;
            case DisconnectReason.PLAYER_CONNECTION_TIMEOUT:
                errorBox.Show(ErrorBoxUI.Error.KICKED_BY_SERVER_TIMEOUT);
                return;
        }

        // Reached for any other token reason: only Timeout or Error shows the connection-lost box,
        // and any other transport reason shows nothing.
        switch(c.DisconnectReason)
        {
            case UdpConnectionDisconnectReason.Timeout:
            case UdpConnectionDisconnectReason.Error:
                errorBox.Show(ErrorBoxUI.Error.CONNECTION_TO_SERVER_LOST);
                break;
        }
    }

    void OnControllerDisconnected(int player)
    {
        // The integer index is cast straight to the Players enum, so it must match that enum's
        // numbering.
        errorBox.Show(ErrorBoxUI.Error.CONTROLLER_DISCONNECTED, (Players)player);
    }
}
