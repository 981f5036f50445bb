/*
 * Flips the given object between active and inactive each time N is pressed.
 */
using UnityEngine;

public class ToggleGameObjectVisibility : MonoBehaviour
{
	[SerializeField]
	private GameObject go;

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.N))
        {
			go.SetActive(!go.activeSelf);
        }
	}
}
