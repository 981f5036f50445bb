using UnityEngine;

/// <summary>
/// The "waiting for players" text beside the countdown. Nothing drives it yet.
/// </summary>
public class WaitingForPlayersUI : MonoBehaviour
{
}
