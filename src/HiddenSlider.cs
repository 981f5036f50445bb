/*
 * Shows the LeftArrow and RightArrow child images only while this object is selected, hiding them
 * at start and on deselect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HiddenSlider : MonoBehaviour, IDeselectHandler, ISelectHandler
{
    Image leftArrow;
    Image rightArrow;

    void Start()
    {
        // Looked up by child name, so the children must be named exactly LeftArrow and RightArrow.
        leftArrow = transform.Find("LeftArrow").GetComponent<Image>();
        rightArrow = transform.Find("RightArrow").GetComponent<Image>();

        ToggleArrows(false);
    }

    public void OnSelect(BaseEventData data)
    {
        ToggleArrows(true);
    }

    public void OnDeselect(BaseEventData data)
    {
        ToggleArrows(false);
    }

    private void ToggleArrows(bool value)
    {
        leftArrow.gameObject.SetActive(value);
        rightArrow.gameObject.SetActive(value);
    }
}
