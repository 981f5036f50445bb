/*
 * Six fire patterns with explicit values 0 to 5; NONE is 5.
 */
using UnityEngine;

public enum WeaponFireType {
    SINGLE_SHOT_SINGLE_AOE = 0,
    SINGLE_SHOT_MULTIPLE_AOE = 1,
    MULTIPLE_SIMULTANEOUSLY = 2,
    MULTIPLE_SERIES = 3,
    NESTED = 4,
    NONE = 5
}
