/*
 * Shows the current level's name in a text box while a level is loaded, and blanks it in the main
 * and win lobbies. It subscribes to LevelManager's load-finished event in Start and unsubscribes
 * in OnDestroy. It starts out hidden until the first load event arrives.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Updates a text box with the current level
/// </summary>
public class LevelNameBox : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI levelText;

    private void Start()
    {
        LevelManager.OnLevelFinishLoading += OnLevelFinishedLoading;
        Hide();
    }

    private void OnDestroy()
    {
        LevelManager.OnLevelFinishLoading -= OnLevelFinishedLoading;
    }

    private void OnLevelFinishedLoading(Theme theme, string level)
    {
        if (theme == Theme.MAINLOBBY || theme == Theme.WINLOBBY)
        {
            Hide();
        }
        else
        {
            // The name shown comes from LevelManager.CurrentLevel, not from the level argument the
            // event passes in.
            Show(LevelManager.CurrentLevel);
        }
    }

    public void Show(string name)
    {
        levelText.text = name;
    }

    public void Hide()
    {
        // Hiding only empties the text; the text component itself stays active.
        levelText.text = "";
    }
}
