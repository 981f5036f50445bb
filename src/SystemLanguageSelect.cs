/*
 * Applies a language at start and loads the next scene right away. The language is the integer
 * saved under game_language, falling back to the system language, or the fixed debug language when
 * the override is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Tanknarok.Localization;

public class SystemLanguageSelect : MonoBehaviour
{
    private string languagePlayerPrefsKey = "game_language";
    [SerializeField]
    private string nextScene = "Lobby Intro";

    [SerializeField]
    private bool debugOverride;
    [SerializeField]
    private SystemLanguage debugLanguage;

    private void Start()
    {
        if (debugOverride == false)
        {
            // The language is stored as its SystemLanguage enum number, so the saved integer is
            // cast back to that enum.
            Tanknarok.Localization.Localize.ChangeLanguage((SystemLanguage)PlayerPrefsUtils.GetInt(languagePlayerPrefsKey, (int)Application.systemLanguage));
        }
        else
        {
            Tanknarok.Localization.Localize.ChangeLanguage(debugLanguage);
        }
        
        SceneManager.LoadScene(nextScene);
    }
}
