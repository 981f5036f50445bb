using UnityEngine;

/// <summary>
/// Label shown with a weapon pickup. The debug hotkeys hide and show every pickup label at once
/// through ToggleDisplay.
/// </summary>
public class PickUpUI : MonoBehaviour
{
    [SerializeField]
    private GameObject display;

    public void ToggleDisplay()
    {
        display.SetActive(!display.activeSelf);
    }
}
