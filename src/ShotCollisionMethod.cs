/*
 * Four cast shapes for shot collision, with values set explicitly from 0 to 3.
 */
using UnityEngine;

public enum ShotCollisionMethod {
    RAYCAST = 0, BOXCAST = 1, SPHERECAST = 2, LINECAST = 3
}
