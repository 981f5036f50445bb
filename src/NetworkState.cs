/*
 * Whether play is LOCAL, with value 0, or ONLINE, with value 1.
 */
using UnityEngine;

public enum NetworkState {
	LOCAL,
	ONLINE
}
