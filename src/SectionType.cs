/*
 * Two section kinds: DISCHARGE at 0 and RADIATION at 1.
 */
using UnityEngine;

public enum SectionType {
    DISCHARGE,
    RADIATION
}
