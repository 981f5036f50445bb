/*
 * Forwards Steam overlay activation to any OnHomeButtonPressed subscribers.
 */
using System;
using UnityEngine;

public class PlatformCallbackHandler
{
    public static Action OnHomeButtonPressed;

    public static void OnSteamOverlayActivated()
    {
        OnHomeButtonPressed?.Invoke();
    }
}
