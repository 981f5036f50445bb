/*
 * Runs the language choice screen for player 0. It loads LanguageSelecterElement assets from
 * resources, drops those whose name starts with an underscore and starts on English. Left and
 * right input move a clamped index that updates the arrows, the flag and the active language.
 * Selecting saves the language, starts the fade and loads the next scene after one second.
 */
using System.Collections.Generic;
using Tanknarok.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class LanguageSelecter : MonoBehaviour
{
    [SerializeField]
    private string nextScene = "Lobby Intro";

    /// <summary>
    /// Image to set a new flag
    /// </summary>
    [SerializeField]
    private Image flagUI;
    /// <summary>
    /// Animators for flag UI
    /// </summary>
    [SerializeField]
    private Animator leftArrow, rightArrow;
    private Animator flagUIAnimator;
    private Animator parentAnimator;
    [SerializeField]
    private Animator screenFader;
    /// <summary>
    /// Index to iterate through the language list
    /// </summary>
    private int currentIndex;
    private int lastIndex;
    /// <summary>
    /// Reference to rewired player 0
    /// </summary>
    private Player rewiredPlayer;

    private LanguageSelecterElement currentLanguage;
    private List<LanguageSelecterElement> languages = new List<LanguageSelecterElement>();

    private void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Add all Language Elments under editAsset to list
        languages.AddRange(Resources.LoadAll<LanguageSelecterElement>(AssetPathsUtil.languageSelecterData));
        // Remove all elements starting with _
        for (int i = languages.Count - 1; i >= 0; i--)
        {
            // Check if first character is _ - if so remove element from list
            if (languages[i].name[0] == '_')
            {
                // Walking from the end keeps RemoveAt from shifting elements the loop has not
                // checked yet.
                languages.RemoveAt(i);
            }
        }

        ErrorCheck();

        rewiredPlayer = ReInput.players.GetPlayer(0);
        flagUIAnimator = flagUI.transform.parent.GetComponent<Animator>();
        parentAnimator = GetComponent<Animator>();

        screenFader.gameObject.SetActive(true);
        screenFader.SetBool("Active", true);

        // Search for the English language element
        for (int i = 0; i < languages.Count; i++)
        {
            if (languages[i].language == SystemLanguage.English)
            {
                // lastIndex equals currentIndex here, so the first display sets flag and language
                // without arrow or pop animations; if no element is English, no language is
                // applied here.
                currentIndex = i;
                lastIndex = currentIndex;
                SetNextLanguage(currentIndex);
            }
        }
    }

    private void SetNextLanguage(int index)
    {
        // Clamping holds the index at the ends; with 5 languages, moving right from 4 asks for 5,
        // gets 4 and plays no animation.
        currentIndex = Mathf.Clamp(index, 0, languages.Count - 1);

        // Language change
        if (currentIndex != lastIndex)
        {
            // Decide which arrows should be shown
            leftArrow.gameObject.SetActive(currentIndex != 0);
            rightArrow.gameObject.SetActive(currentIndex != languages.Count - 1);

            // Trigger left and right arrow animation states based on movement direction
            if (currentIndex < lastIndex)
            {
                // The arrow on the side the selection moved toward plays its trigger.
                leftArrow.SetTrigger("MoveUp");
            }
            else if (currentIndex > lastIndex)
            {
                rightArrow.SetTrigger("MoveUp");
            }

            flagUIAnimator.SetTrigger("Pop");

            lastIndex = currentIndex;
        }

        currentLanguage = languages[currentIndex];
        flagUI.sprite = currentLanguage.flag;
        // The language is applied on every call, even when the index did not change.
        Tanknarok.Localization.Localize.ChangeLanguage(currentLanguage.language);
    }

    /// <summary>
    /// The else-if chain handles at most one press per frame, left before right before select.
    /// </summary>
    private void Update()
    {
        // Language change
        if (rewiredPlayer.GetButtonDown(RewiredInputStrings.menuLeft))
        {
            MoveLeft();
        }
        else if (rewiredPlayer.GetButtonDown(RewiredInputStrings.menuRight))
        {
            MoveRight();
        }
        else if (rewiredPlayer.GetButtonDown(RewiredInputStrings.menuSelect))
        {
            SelectLanguage();
        }
    }

    public void MoveRight()
    {
        SetNextLanguage(currentIndex + 1);
    }

    public void MoveLeft()
    {
        SetNextLanguage(currentIndex - 1);
    }

    private void ErrorCheck()
    {
        if (flagUI == null)
        {
            // Disabling the component stops Update, so no input is read.
            enabled = false;
            return;
        }

        if (languages.Count == 0)
        {
            enabled = false;
            return;
        }
    }

    public void SelectLanguage()
    {
        // Loading waits one second so the scale-down and fade can play, and disabling stops
        // further input meanwhile.
        Invoke("LoadNext", 1f);
        LocalizeUtils.PlayerLanguage = Localize.currentLanguage;
        enabled = false;
        parentAnimator.SetTrigger("ScaleDown");
        screenFader.SetBool("Active", false);
    }

    private void LoadNext()
    {
        SceneManager.LoadScene(nextScene);
    }
}
