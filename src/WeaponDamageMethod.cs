/*
 * Damage delivery method: HITSCAN at 0 or PROJECTILE at 1.
 */
using UnityEngine;

public enum WeaponDamageMethod {
	HITSCAN, PROJECTILE
}
