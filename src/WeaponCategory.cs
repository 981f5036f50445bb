/*
 * Weapon categories BARREL, ADDON and BUFF, then the super variants at 3 and 4.
 */
using UnityEngine;

public enum WeaponCategory {
	BARREL,
	ADDON,
	BUFF,
    SUPERBARREL,
    SUPERADDON
}
