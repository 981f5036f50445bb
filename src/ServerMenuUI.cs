/*
 * Starts the canvas group hidden, then shows or hides it whenever ServerMenu raises OnMenuToggle.
 */
using UnityEngine;

public class ServerMenuUI : MonoBehaviour
{
    [SerializeField] private CanvasGroupAlphaAnimator canvasGroup;
    [SerializeField] private ServerMenu serverMenu;

    private void Start()
    {
        canvasGroup.Force(false);
        serverMenu.OnMenuToggle += OnMenuToggle;
    }
    private void OnMenuToggle(bool value)
    {
        canvasGroup.Toggle(value, false);
    }
}
