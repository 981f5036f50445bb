/*
 * Static fields holding a player count and whether play is local or online.
 */
using UnityEngine;

public class MultiplayerManager : MonoBehaviour
{
    public static int numberOfPlayers;
    public static MultiplayerState multiplayerState;

    public enum MultiplayerState
    {
        LOCAL,
        ONLINE
    }
}
