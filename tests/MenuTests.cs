/*
 * Drives the in-game menus through the paths players use: Rewired actions sent with Press, and
 * pointer events handed straight to entries by Click. Entries are found by GameObject name. Their
 * state is read back from the "Label" and "Value" TMP_Text children, the Scenes settings
 * variables, QualitySettings and post-processing, and FMOD bus state. Most tests start with Join
 * so a tank is in the lobby, and OpenOptions expects the pause menu to open with its cursor on
 * resume. The remaining tests load a scene directly or build components on bare GameObjects.
 */
using System;
using Tanknarok.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    // Boots to the lobby with player 1's tank in it, so the game is STARTED and the menu listens.
    private static void Join()
    {
        Boot();
        Press(0, RewiredInputStrings.lobbyJoin);
        EngineLoop.RunFrames(30);
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so an entry on a hidden panel makes this throw
    /// a NullReferenceException rather than fail an assert.
    /// </summary>
    private static T Entry<T>(string key) where T : Component
    {
        return GameObject.Find(key).GetComponent<T>();
    }

    /// <summary>
    /// The tests read the cursor from label colour: yellow for the current entry, white for others
    /// and gray for a locked entry.
    /// </summary>
    private static Color LabelColor(string key)
    {
        return GameObject.Find(key).transform.Find("Label").GetComponent<TMP_Text>().color;
    }

    private static string Value(string key)
    {
        return GameObject.Find(key).transform.Find("Value").GetComponent<TMP_Text>().text;
    }

    // A click as the event system gives it: the pointer enters the entry, then presses it.
    private static void Click(string key, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
    {
        SelectableCustom entry = Entry<SelectableCustom>(key);
        entry.OnPointerEnter(new PointerEventData(EventSystem.current));
        ((IPointerDownHandler)entry).OnPointerDown(new PointerEventData(EventSystem.current) { button = button });
    }

    private static void OpenOptions()
    {
        // From resume, one menuDown reaches options and menuSelect opens that panel. One frame is
        // then run before callers look up option entries.
        Press(0, RewiredInputStrings.generalOpenMenu);
        Press(0, RewiredInputStrings.menuDown);
        Press(0, RewiredInputStrings.menuSelect);
        EngineLoop.RunFrame();
    }

    // Presses a menu action for player 1 the given number of times, a frame apart so each press is seen.
    private static void Step(string action, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            Press(0, action);
            EngineLoop.RunFrame();
        }
    }

    /// <summary>
    /// Reads state.volume off the bus through the Get helper, giving 0 to 1 where the sliders give
    /// 0 to 100. For example, a master slider of 90 is read back as 0.9.
    /// </summary>
    private static float BusVolume(string path)
    {
        return Get<float>(Get<object>(FMODUnity.RuntimeManager.GetBus(path), "state"), "volume");
    }

    [Fact]
    public void PauseMenuOpensForItsOwnerWalksEntriesAndTabsAndCloses()
    {
        Join();
        Press(1, RewiredInputStrings.generalOpenMenu);
        // Player index 1 opened the menu, so it owns the cursor, and time stands still while the
        // menu is open.
        Assert.Equal(MenuNavigation.MenuState.OPEN, MenuNavigation.menuState);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(Color.yellow, LabelColor("menu_main_resume"));

        // Only the player who opened it moves the cursor.
        Press(0, RewiredInputStrings.menuDown);
        Assert.Equal(Color.yellow, LabelColor("menu_main_resume"));
        Press(1, RewiredInputStrings.menuDown);
        Assert.Equal(Color.white, LabelColor("menu_main_resume"));
        Assert.Equal(Color.yellow, LabelColor("menu_main_options"));

        Press(1, RewiredInputStrings.menuSelect);
        Assert.Null(GameObject.Find("Main Panel"));
        Assert.Equal(Color.yellow, LabelColor("menu_options_mastervolume"));
        Press(1, RewiredInputStrings.menuBack);
        Assert.NotNull(GameObject.Find("Main Panel"));
        Press(1, RewiredInputStrings.menuClose);
        Assert.Equal(MenuNavigation.MenuState.CLOSED, MenuNavigation.menuState);
        Assert.Null(GameObject.Find("Menu Parent"));
        Assert.Equal(1f, Time.timeScale);

        // Reopened, each tab keeps one subscription however often the menu closed on it.
        Press(0, RewiredInputStrings.generalOpenMenu);
        MenuTab main = GameObject.Find("Main Tab").GetComponent<MenuTab>();
        Click("menu_main_options");
        Press(0, RewiredInputStrings.menuClose);
        Press(0, RewiredInputStrings.generalOpenMenu);
        Click("menu_main_options");
        Press(0, RewiredInputStrings.menuBack);
        // GetInvocationList has one entry per subscription, so a handler left over from the first
        // open would make this two.
        Assert.Single(main.OnNavigateNext.GetInvocationList());

        // Resume leaves the menu.
        Click("menu_main_resume");
        Assert.Equal(MenuNavigation.MenuState.CLOSED, MenuNavigation.menuState);
    }

    [Fact]
    public void VolumeSlidersSetTheirBusesAndSfxAlsoSetsAmbienceAndUi()
    {
        Join();
        EngineLoop.RunFrame();
        OpenOptions();
        Assert.Equal("100", Value("menu_options_mastervolume"));

        // Both sliders start at 100 and each step is 10. One menuLeft sets master to 90, two
        // menuDown reach sfx, and two menuLeft take sfx from 100 to 80.
        Step(RewiredInputStrings.menuLeft);
        Step(RewiredInputStrings.menuDown, 2);
        Step(RewiredInputStrings.menuLeft, 2);

        Assert.Equal(90, Scenes.Settings.masterVolume.Variable);
        Assert.Equal(80, Scenes.Settings.sfxVolume.Variable);
        Assert.Equal("80", Value("menu_options_sfxvolume"));
        // The master bus follows masterVolume and music stays at 1. The sfx value of 80 lands on
        // the SFX, ambience and UI buses alike as 0.8.
        Assert.Equal(0.9f, BusVolume("bus:/"), 3);
        Assert.Equal(1f, BusVolume("bus:/Music_MASTER"), 3);
        foreach (string bus in new[] { "bus:/SFX_MASTER", "bus:/AMB_MASTER", "bus:/UI_MASTER" })
        {
            Assert.Equal(0.8f, BusVolume(bus), 3);
        }
    }

    [Fact]
    public void OptionsApplyGraphicsMatchControllerAndQuit()
    {
        Join();
        OpenOptions();
        foreach (string key in new[] { "menu_options_fullscreen", "menu_options_antialiasing", "menu_options_vsync",
            "menu_options_ambientocclusion", "menu_options_bloom", "menu_options_softparticles", "controls_setting_assigncontroller" })
        {
            Click(key);
        }
        // Shadows is a stepping entry; one click leaves (All, Medium). The right click on
        // maxPoints gives 10, and single clicks give maxhealth 3 and screenshake 50.
        Click("menu_options_shadows");
        Click("menu_gameoptions_maxPoints", PointerEventData.InputButton.Right);
        Click("menu_gameoptions_maxhealth");
        Click("menu_gameoptions_screenshake");

        Assert.False(Screen.fullScreen);
        Assert.Equal(2, QualitySettings.antiAliasing);
        Assert.Equal(PostProcessLayer.Antialiasing.FastApproximateAntialiasing, UnityEngine.Object.FindObjectOfType<PostProcessLayer>().antialiasingMode);
        Assert.Equal(0, QualitySettings.vSyncCount);
        // Ambient occlusion and bloom go off in the profile the game camera renders with.
        PostProcessProfile cameraProfile = Camera.main.GetComponent<PostProcessVolume>().profile;
        Assert.False(cameraProfile.GetSetting<AmbientOcclusion>().enabled.value);
        Assert.False(cameraProfile.GetSetting<Bloom>().enabled.value);
        Assert.False(QualitySettings.softParticles);
        Assert.False(InputManager.allowControllerForPlayer1);
        Assert.Equal("Off", Value("controls_setting_assigncontroller"));
        Assert.Equal((ShadowQuality.All, ShadowResolution.Medium), (QualitySettings.shadows, QualitySettings.shadowResolution));
        Assert.Equal(10, Scenes.MaxScore.Variable);
        Assert.Equal(3, Scenes.Settings.maxHealth.Variable);
        Assert.Equal(50, Scenes.Settings.screenShake.Variable);

        // A second click turns each toggle back, and the Value text follows the setting:
        // vSyncCount 1 shows "On".
        Click("menu_options_vsync");
        Click("menu_options_ambientocclusion");
        Click("menu_options_bloom");
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal("On", Value("menu_options_vsync"));
        Assert.True(cameraProfile.GetSetting<AmbientOcclusion>().enabled.value);
        Assert.True(cameraProfile.GetSetting<Bloom>().enabled.value);

        // In a level the match settings are locked; quitting to the lobby leaves the level.
        Press(0, RewiredInputStrings.menuClose);
        StartMatch();
        OpenOptions();
        Click("menu_gameoptions_maxPoints");
        Assert.Equal(10, Scenes.MaxScore.Variable);
        // Inside a level the click leaves MaxScore at 10, and the label turns gray to show the
        // entry is locked.
        Assert.Equal(Color.gray, LabelColor("menu_gameoptions_maxPoints"));
        Press(0, RewiredInputStrings.menuBack);
        Click("menu_exit_desktop");
        Assert.True(Application.quitRequested);
        Click("menu_exit_lobby");
        EngineLoop.RunFrames(120);
        Assert.Equal(MenuNavigation.MenuState.CLOSED, MenuNavigation.menuState);
        Assert.True(LevelManager.InLobby());
        Assert.NotNull(GameObject.Find("Default Lobby"));
    }

    [Fact]
    public void LanguageFromOptionsShowsEverywhereAndTheNextStartAppliesIt()
    {
        Join();
        OpenOptions();
        // The counter is subscribed after the menu opens, so it counts only this click's change,
        // and exactly one event is expected.
        int changes = 0;
        Localize.OnLanguageChanged += () => changes++;
        Click("menu_languagelabel", PointerEventData.InputButton.Right);

        Assert.Equal(1, changes);
        Assert.Equal(SystemLanguage.Norwegian, Localize.currentLanguage);
        Assert.Equal("Hovedvolum", GameObject.Find("menu_options_mastervolume").transform.Find("Label").GetComponent<TMP_Text>().text);
        Assert.Equal("På", Value("menu_options_fullscreen"));

        // The next start: a fresh engine and game, the same saved settings.
        EngineLoop.Reset();
        ResetGameStatics();
        Scenes.Register();
        Join();
        // Checked right after Join, before any menu opens, so the language comes from the saved
        // setting at start and not from the options panel.
        Assert.Equal(SystemLanguage.Norwegian, Localize.currentLanguage);
        Press(0, RewiredInputStrings.generalOpenMenu);
        Assert.Equal("Fortsett", GameObject.Find("menu_main_resume").transform.Find("Label").GetComponent<TMP_Text>().text);
        Assert.Equal("Gå til lobbyen", GameObject.Find("menu_exit_lobby").transform.Find("Label").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void LanguagePickerStepsThroughTheFlagsAndSavesThePick()
    {
        SceneManager.LoadScene("Language Select");
        EngineLoop.RunFrames(2);
        TMP_Text title = GameObject.Find("Title").GetComponent<TMP_Text>();
        Assert.Equal("Select language", title.text);

        Step(RewiredInputStrings.menuRight);
        Assert.Equal("Velg språk", title.text);
        // Assert.Same compares references, so the flag shown must be the very sprite held by the
        // Norwegian asset.
        Assert.Same(Resources.Load<LanguageSelecterElement>("ScriptableObjects/Localization/Norwegian").flag,
            GameObject.Find("Flag").GetComponent<UnityEngine.UI.Image>().sprite);
        Step(RewiredInputStrings.menuLeft);
        // Stepping back changes Localize.currentLanguage at once, before any select; the next step
        // returns to Norwegian.
        Assert.Equal(SystemLanguage.English, Localize.currentLanguage);
        Step(RewiredInputStrings.menuRight);

        Step(RewiredInputStrings.menuSelect);
        EngineLoop.RunFrames(61);
        Assert.Equal("Lobby Intro", SceneManager.GetActiveScene().name);
        // The pick is stored as the SystemLanguage enum's integer under game_language.
        Assert.Equal((int)SystemLanguage.Norwegian, PlayerPrefs.GetInt("game_language"));
    }

    [Fact]
    public void InfoPanelsShowInTurnSpaceSkipsAndTheLobbyLoadsAfterTheLast()
    {
        SceneManager.LoadScene("Loading");
        EngineLoop.RunFrames(16);
        Assert.NotNull(GameObject.Find("Info Panel 2"));
        // Precision 1 rounds to one decimal place, so the panel's alpha is checked near 0.5 while
        // it fades.
        Assert.Equal(0.5f, UnityEngine.Object.FindObjectOfType<CanvasGroup>().alpha, 1);

        Input.SetKey(KeyCode.Space, true);
        EngineLoop.RunFrame();
        Input.SetKey(KeyCode.Space, false);
        // A single Space frame swaps panel 2 for panel 3 without leaving the Loading scene. The
        // lobby loads 182 frames later.
        Assert.Null(GameObject.Find("Info Panel 2"));
        Assert.NotNull(GameObject.Find("Info Panel 3"));
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);

        EngineLoop.RunFrames(182);
        Assert.Equal("Lobby Intro", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CornerLabelsShowInTheOnlineMenuWithTheRegionInUse()
    {
        Join();
        TMP_Text region = GameObject.Find("Region").GetComponent<TMP_Text>();
        Assert.Equal("Russia", region.text);
        OpenOptions();
        Click("onlinelobby_ui_region", PointerEventData.InputButton.Right);
        Press(0, RewiredInputStrings.menuClose);
        Assert.Equal(BoltRegions.BoltRegion.RUSSIAEAST, InitBolt.bestRegion);
        Assert.Equal("Russia East", region.text);

        CanvasGroup info = GameObject.Find("Corner Info").GetComponent<CanvasGroup>();
        CanvasGroup label = GameObject.Find("Corner Region").GetComponent<CanvasGroup>();
        // The corner labels start hidden. The ONLINE menu state together with the OnEnterIDJoin
        // Bolt state, plus 31 frames, brings both to full alpha.
        Assert.Equal((0f, 0f), (info.alpha, label.alpha));
        IngameNetworkMenu.OnMenuStateChanged(IngameNetworkMenu.MenuState.ONLINE);
        InitBolt.OnInitBoltStateChanged(InitBolt.InitBoltState.OnEnterIDJoin);
        EngineLoop.RunFrames(31);
        // While the corner labels show, the region text reads Europe rather than the picked best
        // region.
        Assert.Equal((1f, 1f), (info.alpha, label.alpha));
        Assert.Equal("Europe", region.text);

        // Hosting shows the best region, then hides the labels.
        HostOnce();
        Assert.Equal("Russia East", region.text);
        EngineLoop.RunFrames(21);
        Assert.Equal((0f, 0f), (info.alpha, label.alpha));
    }

    [Fact]
    public void ABoolEntryFindsItsTextBelowItAndATabWithNothingToSelectIgnoresMoves()
    {
        GameObject toggle = new GameObject("Toggle");
        GameObject text = new GameObject("Value");
        text.transform.SetParent(toggle.transform);
        text.AddComponent<TextMeshProUGUI>();
        Set(text.AddComponent<LocalizedText>(), "textKey", "");
        // A true default writes "On" into the child named Value, even though this bare entry has
        // no Label child.
        toggle.AddComponent<BoolMenuButtonCustom>().SetupDefaultVar(true);
        Assert.Equal("On", text.GetComponent<TMP_Text>().text);

        MenuTab tab = new GameObject("Tab").AddComponent<MenuTab>();
        Set(tab, "menu", new GameObject("Panel"));
        // The tab's panel holds no selectable entries. Selecting the tab and moving down must not
        // throw, and the tab stays active.
        tab.Select();
        tab.FindSelectable(Direction.DOWN);
        Assert.True(tab.gameObject.activeSelf);
    }
}
