/*
 * Keeps an Image's sprite matching the active control scheme, taking an icon from the collection
 * once at start and again on every scheme-change event, and unsubscribing when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ControlUIIconChanger :MonoBehaviour {

    [SerializeField]
    private ControlUIIcons iconCollection;

    private Image iconDisplay;

    private void Start() {
        iconDisplay = GetComponent<Image>();

        ControlSchemeDetecter.OnControlSchemeChanged += OnControlSchemeChanged;

        OnControlSchemeChanged(ControlSchemeDetecter.currentControlScheme, ControlSchemeDetecter.currentControllerType);
    }

    private void OnDestroy() {
        ControlSchemeDetecter.OnControlSchemeChanged -= OnControlSchemeChanged;
    }

    private void OnControlSchemeChanged(ControlScheme controlScheme, ControllerTypes controllerType) {
        iconDisplay.sprite = iconCollection.GetIcon(controlScheme, controllerType);
    }

}
