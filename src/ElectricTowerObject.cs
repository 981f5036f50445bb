/*
 * Serializable placement record for one tower: a position plus a rotation that defaults to
 * identity.
 */
using UnityEngine;

[System.Serializable]
public class ElectricTowerObject {
	public Vector3 position;
	public Quaternion rotation;

	public ElectricTowerObject(Vector3 pos) {
		position = pos;
		rotation = Quaternion.identity;
	}
}
