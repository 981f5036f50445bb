/*
 * Prepares the shared settings asset, the chat and emote prefabs and the language and loading
 * scenes in RegisterMenus. It then builds the pause menu, chat and corner labels in BuildMenus.
 * RegisterMenus must run first, because it assigns Settings and the static prefab fields that
 * BuildMenus passes on; the loop part reads Settings too. The pause menu is a set of tabs whose
 * hidden panels are filled with entries by Entry and linked for up and down navigation by Chain.
 * Each option entry is collected with its field name in one list that OptionsMenu receives.
 */
using System;
using System.Collections.Generic;
using Tanknarok.Chat;
using Tanknarok.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The menus' part: the settings asset, the language picker and loading scenes, and in "Lobby Intro"
/// the pause menu with its options and kick/mute tabs, the chat and emote objects and the corner labels.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// Public so the other parts can read the volume variables from it. It stays null until
    /// RegisterMenus runs.
    /// </summary>
    public static GameSettings Settings;

    /// <summary>
    /// Filled by CreateChatPrefabs and read by BuildMenus, so they hold null until RegisterMenus
    /// has run.
    /// </summary>
    private static ChatPopup chatPopupPrefab;
    private static ChatWindowElement chatLinePrefab;
    private static TypingIndicator typingIndicatorPrefab;
    private static RadialMenu radialMenuPrefab;
    private static EmojiPlayer emojiPlayerPrefab;
    private static EmojiSettings[] emojis;

    private static void RegisterMenus()
    {
        // The one settings asset, which the network part made for the match settings it syncs.
        Settings = gameSettings;
        // Volumes and screen shake start at 100 and graphics at 0, each its own IntVariable asset.
        // The two UI toggles are fresh BoolVariable assets.
        Set(Settings, "masterVolume", Variable(100), "musicVolume", Variable(100), "sfxVolume", Variable(100),
            "screenShake", Variable(100), "graphics", Variable(0),
            "powerupUI", Asset<BoolVariable>(null), "healthUI", Asset<BoolVariable>(null), "postProcessingProfile", DefaultProfile);
        // One language asset per language, stored at languageSelecterData plus the enum name, such
        // as the path ending in "English".
        foreach (SystemLanguage language in new[] { SystemLanguage.English, SystemLanguage.Norwegian })
        {
            Asset<LanguageSelecterElement>(AssetPathsUtil.languageSelecterData + language, "language", language, "flag", new Sprite());
        }
        CreateChatPrefabs();
        // Registers only the builders here; the scenes' objects are made when the scene manager
        // calls them.
        SceneManager.RegisterScene("Language Select", BuildLanguagePicker);
        SceneManager.RegisterScene("Loading", BuildLoading);
    }

    private static void CreateChatPrefabs()
    {
        GameObject popup = EngineLoop.CreatePrefab("ChatPopup");
        Add<RectTransform>(popup);
        // The text sits under a separate Scaler RectTransform, which ChatPopup also gets as its
        // scalerRect.
        RectTransform scaler = Add<RectTransform>(Obj("Scaler", popup.transform));
        chatPopupPrefab = Add<ChatPopup>(popup, "textField", Add<Text>(Obj("Text", scaler)), "popupAnimCurve", curve,
            "dissapearAnimCurve", curve, "scalerRect", scaler);

        GameObject line = EngineLoop.CreatePrefab("ChatWindowElement");
        Add<TextMeshProUGUI>(line);
        chatLinePrefab = Add<ChatWindowElement>(line);

        GameObject indicator = EngineLoop.CreatePrefab("TypingIndicator");
        Add<RectTransform>(indicator);
        Add<Animator>(indicator);
        typingIndicatorPrefab = Add<TypingIndicator>(indicator);

        GameObject emoji = EngineLoop.CreatePrefab("EmojiPlayer");
        Add<RectTransform>(emoji);
        GameObject movement = Obj("Movement", emoji.transform);
        emojiPlayerPrefab = Add<EmojiPlayer>(emoji, "emojiAnimator", Add<Animator>(emoji), "movementParent", Add<RectTransform>(movement),
            "yMovementCurve", curve, "scaleCurve", curve);

        GameObject radial = EngineLoop.CreatePrefab("RadialMenu");
        Add<RectTransform>(radial);
        Transform elements = Obj("Elements", radial.transform).transform;
        // One EmojiSettings per emote slot, sized by the TOTAL_SLOTS member. Slot i's settings and
        // the radial menu's Element i share the index. Slot 0, for example, gets the sound
        // "event:/Emotes/Emote 0".
        emojis = new EmojiSettings[(int)EmojiSlots.TOTAL_SLOTS];
        for (int i = 0; i < emojis.Length; i++)
        {
            emojis[i] = Asset<EmojiSettings>(null, "animation", new AnimationClip(), "thumbnail", new Sprite(), "jumpCurve", curve,
                "sfx", "event:/Emotes/Emote " + i);
            GameObject element = Obj("Element " + i, elements);
            Add<RectTransform>(element);
            Add<RadialMenuElement>(element, "selectionAnimCurve", curve, "elementUI", Add<Image>(element), "iconComponent", Add<Image>(Obj("Icon", element.transform)));
        }
        radialMenuPrefab = Add<RadialMenu>(radial, "elementParent", elements);
    }

    private static void BuildMenus(Transform ui, GameObject camera)
    {
        Add<EventSystem>(Obj("EventSystem", ui));

        GameObject pause = Obj("Pause Menu", ui);
        Transform menuParent = Obj("Menu Parent", pause.transform).transform;
        // Three tabs whose panels start hidden. Entries go into the returned panel transforms,
        // while the MenuTab objects serve as navigation targets.
        Transform mainPanel = Tab("Main", menuParent, out MenuTab main);
        Transform optionsPanel = Tab("Options", menuParent, out MenuTab options);
        Transform kickMutePanel = Tab("Kick Mute", menuParent, out MenuTab kickMute);

        List<SelectableCustom> entries = new List<SelectableCustom>();
        // Resume gets a null next tab, while Options and Kick Mute point at their tabs.
        // entries[^1] is the entry just added.
        foreach ((string key, MenuTab next) in new (string, MenuTab)[] { ("menu_main_resume", null), ("menu_main_options", options), ("menu_main_kickmute", kickMute) })
        {
            entries.Add(Entry(mainPanel, key, typeof(MenuButtonCustom)));
            Add<MenuNavigationElement>(entries[^1].gameObject, "nextMenuTab", next);
        }
        // The two quit entries get no MenuNavigationElement. They go into optionFields instead, so
        // OptionsMenu gets them.
        SelectableCustom quitToLobby = Entry(mainPanel, "menu_exit_lobby", typeof(MenuButtonCustom));
        SelectableCustom quitToDesktop = Entry(mainPanel, "menu_exit_desktop", typeof(MenuButtonCustom));
        entries.AddRange(new[] { quitToLobby, quitToDesktop });
        // Links the five main entries from Resume down to quit-to-desktop.
        Chain(entries);
        // Alternating field names and values. Every option entry adds two items, so with the 17
        // options below the list holds 4 + 34 = 38 items before the last eight.
        List<object> optionFields = new List<object> { "quitToLobby", quitToLobby, "quitToDesktop", quitToDesktop };

        // Volume sliders step 0 to 100 by 10. maxPoints and maxHealth share the counts list, but
        // Entry copies it for each entry.
        List<int> volumes = new List<int> { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };
        List<int> counts = new List<int> { 1, 3, 5, 10 };
        entries = new List<SelectableCustom>();
        foreach ((string field, string key, Type type, List<int> choices) in new (string, string, Type, List<int>)[]
        {
            ("masterVolume", "menu_options_mastervolume", typeof(IntSliderCustom), volumes),
            ("musicVolume", "menu_options_musicvolume", typeof(IntSliderCustom), volumes),
            ("sfxVolume", "menu_options_sfxvolume", typeof(IntSliderCustom), volumes),
            ("resolution", "menu_options_resolution", typeof(StringSliderCustom), null),
            ("fullScreen", "menu_options_fullscreen", typeof(BoolMenuButtonCustom), null),
            ("antialiasing", "menu_options_antialiasing", typeof(BoolMenuButtonCustom), null),
            ("vsync", "menu_options_vsync", typeof(BoolMenuButtonCustom), null),
            ("shadows", "menu_options_shadows", typeof(StringSliderCustom), null),
            ("ambientOcclusion", "menu_options_ambientocclusion", typeof(BoolMenuButtonCustom), null),
            ("bloom", "menu_options_bloom", typeof(BoolMenuButtonCustom), null),
            ("softParticles", "menu_options_softparticles", typeof(BoolMenuButtonCustom), null),
            ("screenShake", "menu_gameoptions_screenshake", typeof(IntSliderCustom), new List<int> { 0, 50, 100 }),
            ("language", "menu_languagelabel", typeof(StringSliderCustom), null),
            ("maxPoints", "menu_gameoptions_maxPoints", typeof(IntSliderCustom), counts),
            ("maxHealth", "menu_gameoptions_maxhealth", typeof(IntSliderCustom), counts),
            ("assignControllerToPlayer1", "controls_setting_assigncontroller", typeof(BoolMenuButtonCustom), null),
            ("networkRegion", "onlinelobby_ui_region", typeof(StringSliderCustom), null)
        })
        {
            // The entry is named after its localization key, and its field name goes into
            // optionFields ahead of it.
            entries.Add(Entry(optionsPanel, key, type, choices));
            optionFields.Add(field);
            optionFields.Add(entries[^1]);
        }
        Chain(entries);
        // The standard health of 3 and points of 5 are both values in the counts list. The
        // PostProcessLayer is added to the camera passed in.
        optionFields.AddRange(new object[] { "gameSettings", Settings, "postProcessLayer", Add<PostProcessLayer>(camera),
            "standardHealth", Variable(3), "standardPoints", Variable(5) });
        Add<MenuNavigation>(pause, "startTab", main, "menuParent", menuParent.gameObject);
        Add<OptionsMenu>(pause, optionFields.ToArray());
        // Given the volume variables that Settings holds.
        Add<AudioVolumeControl>(pause, "masterVolume", Settings.masterVolume, "musicVolume", Settings.musicVolume, "sfxVolume", Settings.sfxVolume);

        // A row per player slot: the nickname and menu buttons "Kick N" and "Mute N" for player N.
        List<KickMuteUIElement> rows = new List<KickMuteUIElement>();
        // Rows 0 to 3 get buttons named Kick 1 to Kick 4 and Mute 1 to Mute 4.
        for (int i = 0; i < 4; i++)
        {
            GameObject row = Obj("Row " + i, kickMutePanel);
            Button kick = RowButton("Kick " + (i + 1), row.transform);
            // kick is the label object itself, so this key sits on the same object as its text.
            // The mute text starts with an empty key.
            Add<LocalizedText>(kick.gameObject, "textKey", "menu_kickmute_kick");
            Button mute = RowButton("Mute " + (i + 1), row.transform);
            rows.Add(Add<KickMuteUIElement>(row, "nicknameText", Text("Nickname", row.transform), "kickButton", kick,
                "muteButton", mute, "muteText", Add<LocalizedText>(mute.gameObject, "textKey", "")));
        }
        // The back entry leads to the main tab. It is not chained, being the only entry on this
        // panel apart from the rows.
        SelectableCustom back = Entry(kickMutePanel, "menu_common_back", typeof(MenuButtonCustom));
        Add<MenuNavigationElement>(back.gameObject, "nextMenuTab", main);
        Add<MenuKickMute>(kickMutePanel.gameObject, "kickMuteElements", rows, "tankList", TankList, "backButton", back.GetComponent<Button>());

        // Each chat feature pairs a local component with a network one on the same object. All of
        // them share TankList.
        GameObject chat = Obj("Chat", ui);
        Add<ChatMuting>(chat, "tankList", TankList, "mutedPlayers", Asset<StringList>(null));
        QuickChat quickChat = Add<QuickChat>(chat, "tankList", TankList);
        Add<Network_QuickChat>(chat);
        GameObject inputGroup = Obj("Chat Input", chat.transform);
        ManualChat manualChat = Add<ManualChat>(chat, "tankList", TankList, "inputField", Add<TMP_InputField>(Obj("Input Field", inputGroup.transform)));
        Add<Network_ManualChat>(chat);
        // Quick and manual chat UIs share one popup prefab. The window and typing indicator work
        // on the same ManualChat instance.
        Add<QuickChatUI>(chat, "messagePopupPrefab", chatPopupPrefab, "quickChat", quickChat, "tankList", TankList);
        Add<ManualChatUI>(chat, "messagePopupPrefab", chatPopupPrefab, "manualChat", manualChat, "tankList", TankList);
        GameObject window = Obj("Chat Window", chat.transform);
        Add<ManualChatWindowUI>(chat, "chatWindowElementPrefab", chatLinePrefab, "manualChat", manualChat, "chatWindowTransform", window.transform,
            "scrollBar", Add<Scrollbar>(window), "inputCanvasGroup", Add<CanvasGroupAlphaAnimator>(inputGroup),
            "messageCanvasGroup", Add<CanvasGroupAlphaAnimator>(window), "tankList", TankList);
        Add<ManualChatTypeIndicatorManager>(chat, "typingIndicatorPrefab", typingIndicatorPrefab, "tankList", TankList, "chatManager", manualChat);
        Add<EmoManager>(chat, "radialMenuPrefab", radialMenuPrefab, "emojiPlayerPrefab", emojiPlayerPrefab, "emojis", emojis, "tankList", TankList);
        Add<Network_EmoManager>(chat);

        // Both corner labels fade through a CanvasGroupAlphaAnimator on their own object. The
        // region text starts with an empty key.
        GameObject cornerInfo = Obj("Corner Info", ui);
        Add<CornerInfoDisplay>(cornerInfo, "canvasGroup", Add<CanvasGroupAlphaAnimator>(cornerInfo));
        GameObject cornerRegion = Obj("Corner Region", ui);
        Add<CanvasGroupAlphaAnimator>(cornerRegion);
        Add<CornerRegionDisplay>(cornerRegion, "regionText", Add<LocalizedText>(Text("Region", cornerRegion.transform).gameObject, "textKey", ""));
    }

    // A tab of the pause menu and its panel, hidden until the tab is selected.
    private static Transform Tab(string name, Transform parent, out MenuTab tab)
    {
        // The panel is a child of its tab object and starts inactive.
        GameObject tabObject = Obj(name + " Tab", parent);
        GameObject panel = Obj(name + " Panel", tabObject.transform);
        panel.SetActive(false);
        tab = Add<MenuTab>(tabObject, "menu", panel);
        return panel.transform;
    }

    // A menu entry named after its label's key: a button, or a slider with its value text and arrows.
    private static SelectableCustom Entry(Transform panel, string key, Type type, List<int> choices = null)
    {
        GameObject entry = Obj(key, panel);
        TextMeshProUGUI label = Text("Label", entry.transform);
        Add<LocalizedText>(label.gameObject, "textKey", key);
        // Types deriving from SliderCustom get a Slider and the others a Button, added before the
        // custom component itself.
        bool slider = typeof(SliderCustom).IsAssignableFrom(type);
        if (slider)
        {
            Add<Slider>(entry);
        }
        else
        {
            Add<Button>(entry);
        }
        // The entry's label is highlighted yellow and greyed out when not editable.
        SelectableCustom selectable = (SelectableCustom)entry.AddComponent(type);
        Set(selectable, "labels", new List<TMP_Text> { label }, "highlightColor", Color.yellow, "unEditableColor", Color.gray);
        if (slider)
        {
            // Only sliders get a value text and the two flashing arrows.
            Set(selectable, "text", Text("Value", entry.transform), "leftArrow", Arrow("LeftArrow", entry.transform),
                "rightArrow", Arrow("RightArrow", entry.transform));
        }
        if (choices != null)
        {
            // A fresh copy per entry, so entries sharing one choice list never share the same List
            // object.
            Set(selectable, "choices", new List<int>(choices));
        }
        if (type == typeof(BoolMenuButtonCustom))
        {
            // Bool entries get their own value text, starting with an empty key.
            Set(selectable, "buttonText", Add<LocalizedText>(Text("Value", entry.transform).gameObject, "textKey", ""));
        }
        return selectable;
    }

    // A kick or mute button of the menu's own kind, its label on itself.
    private static Button RowButton(string name, Transform row)
    {
        // The label object carries the MenuButtonCustom, and the Button found on it is returned
        // for the kick and mute rows.
        TextMeshProUGUI label = Text(name, row);
        Add<MenuButtonCustom>(label.gameObject, "labels", new List<TMP_Text> { label }, "highlightColor", Color.yellow, "unEditableColor", Color.gray);
        return label.GetComponent<Button>();
    }

    private static FlashingUI Arrow(string name, Transform parent)
    {
        GameObject arrow = Obj(name, parent);
        return Add<FlashingUI>(arrow, "uiImage", Add<Image>(arrow), "flashColor", Color.yellow);
    }

    // Up and down navigation through a panel's entries, in order.
    private static void Chain(List<SelectableCustom> entries)
    {
        // With three entries, the first has no up target, the second links to both neighbours, and
        // the third has no down target.
        for (int i = 0; i < entries.Count; i++)
        {
            entries[i].GetComponent<Selectable>().navigation = new Navigation
            {
                selectOnUp = i > 0 ? entries[i - 1].GetComponent<Selectable>() : null,
                selectOnDown = i < entries.Count - 1 ? entries[i + 1].GetComponent<Selectable>() : null
            };
        }
    }

    private static IntVariable Variable(int value)
    {
        // Each call makes a separate IntVariable asset, so equal start values never share one
        // asset.
        return Asset<IntVariable>(null, "variable", value);
    }

    // The flag picker: arrows step through the language assets, select goes on to the lobby.
    private static void BuildLanguagePicker()
    {
        GameObject picker = Obj("Language Selecter");
        Add<Animator>(picker);
        GameObject flag = Obj("Flag Holder", picker.transform);
        Add<Animator>(flag);
        Add<LanguageSelecter>(picker, "flagUI", Add<Image>(Obj("Flag", flag.transform)), "leftArrow", Add<Animator>(Obj("Left Arrow", picker.transform)),
            "rightArrow", Add<Animator>(Obj("Right Arrow", picker.transform)), "screenFader", Add<Animator>(Obj("Fader", picker.transform)));
        Add<LocalizedText>(Text("Title", picker.transform).gameObject, "textKey", "menu_languageselect");
        // Only the picker is activated here; its children come up with it.
        Activate(picker);
    }

    // The loading screen: info panels shown in turn while "Lobby Intro" loads behind them.
    private static void BuildLoading()
    {
        GameObject panels = Obj("Info Panels");
        InfoPanelStepByStep sequence = Add<InfoPanelStepByStep>(panels);
        // Two panels named Info Panel 2 and Info Panel 3, visible for two and three seconds.
        foreach (float duration in new[] { 2f, 3f })
        {
            Add<InfoPanelElement>(Obj("Info Panel " + duration, panels.transform), "visibleDuration", duration);
        }
        GameObject loader = Obj("Loader");
        // The loader gets the panel sequence, and both objects are activated together.
        Add<AsyncSceneLoader>(loader, "infoSeqeuence", sequence);
        Activate(panels, loader);
    }
}
