/*
 * Fires the inspector-set OnClicked event on pointer press rather than on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CustomButtonEvent : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] UnityEvent OnClicked;

    public void OnPointerDown(PointerEventData eventData)
    {
        OnClicked?.Invoke();
    }
}
