/*
 * Five game modes numbered 0 to 4, followed by NONE at 5.
 */
using UnityEngine;

public enum GameModeState {
    CAPTURETHEFLAG,
    KINGOFTHEHILL,
    COINCOLLECTOR,
    METEORSHOWER,
    COLLAPSINGAREA,
    NONE
}
