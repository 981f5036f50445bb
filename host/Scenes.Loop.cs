/*
 * Builds the match loop, lobby and debug objects of the lobby scene under the camera rig, UI,
 * lobby, manager and network roots passed in. BuildLoop starts by filling each Rewired player's
 * map rule sets and action categories. It then adds the lobby components, calls BuildDebugTools,
 * and creates the loading and start screens, HUD pieces, prefabs, error box, screensaver and
 * control icon in turn. The small helpers at the end create the repeated button, fader and
 * localized-text objects. Some steps read state set elsewhere: Settings from the menus part, and
 * components that must already sit on the objects passed in.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Tanknarok.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The match loop's, the lobby's and the input's part of Lobby Intro: the start-screen UI, the HUD
/// (level name, join slots, score panels, ready markers, join pop-ups), the error box, the idle
/// screensaver, the lobby respawner, the control icon, the debug tools (hotkeys, level picker,
/// weapon assigner, input-map reset), and the map rule sets of the project's Rewired players.
/// </summary>
public static partial class Scenes
{
    private static void BuildLoop(GameObject cameraRig, GameObject ui, GameObject lobbyFunctionality, GameObject managers, GameObject network)
    {
        // The Rewired configuration gives every player the rule sets in InputManagerControlMapEnabler's order, each
        // switching on map categories: PLAYING Default and Tank, LOBBY these and Lobby, IN_MENU Menu, the others
        // (text chat, online search, ...) Default. The maps bind the menu actions in Menu, the tank's and the
        // emotes' in Tank, the lobby's in Lobby, and the rest (general, chat text, online, debug) in Default.
        string[][] ruleSets = { new[] { "Default", "Tank" }, new[] { "Default", "Tank", "Lobby" }, new[] { "Menu" } };
        // Pads each player's rule set list to seven entries. For a player with none, index 0 gets
        // Default and Tank, 1 gets Default, Tank and Lobby, 2 gets Menu, and 3 to 6 get only
        // Default. Rule sets a player already has stay untouched, so a player starting with two
        // gains only indices 2 to 6. A player with seven or more gains nothing.
        foreach (Player player in ReInput.players.AllPlayers)
        {
            List<ControllerMapEnabler.RuleSet> playerRuleSets = player.controllers.maps.mapEnabler.ruleSets;
            while (playerRuleSets.Count < 7)
            {
                ControllerMapEnabler.RuleSet ruleSet = new ControllerMapEnabler.RuleSet();
                ruleSet.categories.AddRange(playerRuleSets.Count < ruleSets.Length ? ruleSets[playerRuleSets.Count] : new[] { "Default" });
                playerRuleSets.Add(ruleSet);
            }
            // Gives every public field of RewiredConsts.Action a category by its name's prefix,
            // tested in order. The || binds tighter than the conditional, so both tank_ and
            // chat_emo_ names go to Tank. A name with none of the prefixes goes to Default.
            // Writing through the indexer replaces any category the name already had.
            foreach (System.Reflection.FieldInfo action in typeof(RewiredConsts.Action).GetFields())
            {
                string name = action.Name;
                player.controllers.maps.actionCategories[name] = name.StartsWith("menu_") ? "Menu"
                    : name.StartsWith("tank_") || name.StartsWith("chat_emo_") ? "Tank" : name.StartsWith("lobby_") ? "Lobby" : "Default";
            }
        }
        Add<LobbyRespawner>(lobbyFunctionality, "tanks", TankList);
        Add<InputManagerControlMapEnabler>(managers);
        BuildDebugTools(cameraRig, ui, managers);

        // The loading screen starts inactive. The Loading Info, Info Panel and Cog faders given to
        // the start screen are its children, while Splash sits directly under the UI root.
        GameObject loading = Obj("Loading Screen", ui.transform);
        loading.SetActive(false);
        GameObject info = Obj("Info Text", loading.transform);
        Add<TextMeshProUGUI>(info);
        Add<MotorShake>(info).enabled = false;
        Add<GameInitializerUI>(Obj("Start Screen", ui.transform), "loadingInfoPanel", Fader("Loading Info", loading), "infoTextPanel", Fader("Info Panel", loading),
            "splashScreen", Fader("Splash", ui), "loadingScreen", loading, "infoText", Add<LocalizedText>(info, "textKey", "misc_loading"),
            "cog", Fader("Cog", loading), "logoShowSnd", "event:/UI/LogoShow", "transitionToLobbySnd", "event:/UI/ToLobby", "startScreenSnapshotEvent", "snapshot:/StartScreen");

        GameObject indicator = EngineLoop.CreatePrefab("Ready Indicator");
        Add<RectTransform>(indicator);
        Text("Ready Text", indicator.transform);
        GameObject bubble = Obj("Ready Bubble", indicator.transform);
        Add<RectTransform>(bubble);
        Add<ReadyUpIndicator>(indicator, "readyUpBouble", bubble, "popUp", Add<PopUpText>(bubble, "popUpSize", curve.Variable), "readyToggleSnd", "event:/UI/Ready");
        // GetComponent gives null if lobbyFunctionality has no ReadyUpManager yet, so that
        // component must already be on it when BuildLoop runs.
        Add<ReadyUpUIContainer>(Obj("Ready Markers", ui.transform), "tanks", TankList, "indicatorPrefab", indicator.GetComponent<ReadyUpIndicator>(),
            "readyUpManager", lobbyFunctionality.GetComponent<ReadyUpManager>());

        GameObject scores = Obj("Score Panels", ui.transform);
        List<ScoreUI> panels = new List<ScoreUI>();
        // Four panels, Score Panel 0 to 3, each bound to the shared Scores list and MaxScore.
        // ScoreContainer then gets the same list, the tank list and all four panels.
        for (int i = 0; i < 4; i++)
        {
            GameObject panel = Obj("Score Panel " + i, scores.transform);
            Add<CanvasGroup>(panel);
            Add<FMODUnity.StudioEventEmitter>(panel);
            panels.Add(Add<ScoreUI>(panel, "scoreList", Scores, "maxScore", MaxScore, "scoreText", Text("Score", panel.transform), "ownerText", Text("Owner", panel.transform)));
        }
        Add<ScoreContainer>(scores, "scorePanels", panels, "tanks", TankList, "scoreList", Scores);

        GameObject levelName = Obj("Level Name", ui.transform);
        Add<LevelNameBox>(levelName, "levelText", Add<TextMeshProUGUI>(levelName));
        GameObject slots = Obj("Join Slots", ui.transform);
        for (int i = 0; i < 4; i++)
        {
            Add<Image>(Obj("Slot " + i, slots.transform));
        }
        Add<AllPlayerJoinUI>(slots, "tanks", TankList, "joinInImage", new Sprite { name = "Join In" }, "joinedImage", new Sprite { name = "Joined" });

        // The pop-up is a prefab, not a scene object. The network object's manager gets its
        // NewPlayerPopUpUI, with one curve serving as both pop and fade curve and a two-second
        // duration.
        GameObject popUp = EngineLoop.CreatePrefab("New Player Pop-Up");
        Add<CanvasGroup>(popUp);
        Add<NewPlayerPopUpUI>(popUp, "nicknameText", Text("Nickname", popUp.transform), "joinText", Text("Join Text", popUp.transform),
            "popCurve", curve, "fadeCurve", curve, "duration", 2f);
        Add<Network_NewPlayerPopUpManager>(network, "popUpUIPrefab", popUp.GetComponent<NewPlayerPopUpUI>());

        GameObject errorBox = Obj("Error Box", ui.transform);
        GameObject box = Obj("Box", errorBox.transform);
        Add<ErrorBoxUI>(errorBox, "box", box, "titleText", Localized("Title", box), "messageText", Localized("Message", box));
        Add<ErrorBoxHandler>(errorBox);
        // The inner box is switched off only after ErrorBoxUI and ErrorBoxHandler are added, so
        // the error box starts with its box hidden. Its title and message start with the key
        // "empty".
        box.SetActive(false);

        GameObject idle = Obj("Idle Screensaver", ui.transform);
        // Reads Settings.musicVolume and sfxVolume, so RegisterMenus must have assigned Settings
        // first. While Settings is still null this line throws a NullReferenceException.
        Add<IdleScreensaver>(idle, "videoPlayer", Add<VideoPlayer>(idle), "idleImage", Add<RawImage>(idle), "musicVolume", Settings.musicVolume,
            "sfxVolume", Settings.sfxVolume, "idleVolume", Asset<IntVariable>(null));

        GameObject icon = Obj("Control Icon", ui.transform);
        Add<Image>(icon);
        Add<ControlUIIconChanger>(icon, "iconCollection", Asset<ControlUIIcons>(null, "keyboard", new Sprite { name = "Keyboard" },
            "xbox", new Sprite { name = "Xbox" }, "ps4", new Sprite { name = "PS4" }));
    }

    /// <summary>
    /// Needs a child named "Simulated Ping And Loss" already under ui, since Find returns null
    /// without one and reading its gameObject then throws. The uiMasterGroup CanvasGroup goes on ui
    /// itself, and the CameraStrategyManager on the camera rig. MusicManager is looked up on
    /// managers and is null if absent.
    /// </summary>
    private static void BuildDebugTools(GameObject cameraRig, GameObject ui, GameObject managers)
    {
        GameObject hotkeys = Obj("Debug Hotkeys", ui.transform);
        GameObject stats = Obj("Network Stats", hotkeys.transform);
        GameObject hotkeyText = EngineLoop.CreatePrefab("Hotkey Text");
        GameObject panel = Obj("Hotkey Panel", hotkeys.transform);
        Debug_Hotkeys script = Add<Debug_Hotkeys>(hotkeys, "uiElement", panel, "pingSimulation", ui.transform.Find("Simulated Ping And Loss").gameObject,
            "globalUIToggler", Asset<BoolVariable>(null, "variable", true), "uiMasterGroup", Add<CanvasGroup>(ui), "lobbyController", Obj("Lobby Controller", hotkeys.transform),
            "networkStats", Add<NetworkStats>(stats, "statsUI", Obj("Stats UI", stats.transform)), "musicManager", managers.GetComponent<MusicManager>(),
            "cameraStrategyManager", Add<CameraStrategyManager>(cameraRig), "hotkeyUITextPrefab", Add<TextMeshProUGUI>(hotkeyText),
            "hotkeyHistoryPanel", Obj("Hotkey History", hotkeys.transform).transform);
        // The panel's buttons for the actions that have no key, each named after its action.
        foreach (string action in new[] { "RemovePlayerTank", "RemoveBotTank", "ToggleAllowBotShooting", "ToggleMusic", "ToggleDebugUIMessages",
            "ToggleCompareWithCmdRecord", "ToggleRecordMode", "CameraSingleTargetWithoutBounds", "CameraSingleTargetWithBounds", "CameraSingleTargetNextTarget",
            "CameraSingleTargetLock", "CameraFreeTargeted", "CameraFreeTargetNextTarget", "CameraFreeLock", "CameraFreeNoTarget", "CameraMultipleTargets" })
        {
            // CreateDelegate binds each name to the parameterless instance method of that name on
            // this Debug_Hotkeys. A name with no such method makes it throw, so the list has to
            // match that class.
            Add<Button>(Obj(action, panel.transform)).onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), script, action));
        }
        // Each click moves the global motor shake up or down by 0.1.
        Add<Button>(Obj("MotorShakeUp", panel.transform)).onClick.AddListener(() => script.ChangeGlobalMotorShake(0.1f));
        Add<Button>(Obj("MotorShakeDown", panel.transform)).onClick.AddListener(() => script.ChangeGlobalMotorShake(-0.1f));

        GameObject themePanel = EngineLoop.CreatePrefab("Theme Panel");
        Add<RectTransform>(themePanel);
        Add<GridLayoutGroup>(themePanel);
        GameObject levelPicker = Obj("Debug Level Loader", ui.transform);
        Add<Debug_LevelLoader>(levelPicker, "levelPanel", Obj("Level Panel", levelPicker.transform).transform, "themeUIPrefab", themePanel,
            "levelUIPrefab", DebugButton("Level Button"));

        GameObject weaponAssign = Obj("Debug Weapon Assign", ui.transform);
        GameObject subMenu = Obj("Weapon Sub Menu", weaponAssign.transform);
        Add<RectTransform>(subMenu);
        Debug_WeaponAssignSubMenu menu = Add<Debug_WeaponAssignSubMenu>(subMenu);
        List<GameObject> playerButtons = new List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            // Copies the index into a fresh local on each pass. Otherwise every lambda would
            // capture the single loop variable and call PlayerSelected(4). The buttons are named
            // Player 1 to 4 but pass 0 to 3.
            int player = i;
            Button button = Add<Button>(Obj("Player " + (i + 1), subMenu.transform));
            button.onClick.AddListener(() => menu.PlayerSelected(player));
            playerButtons.Add(button.gameObject);
        }
        // The list is set only after all four buttons exist, and the sub menu then goes to
        // Debug_WeaponAssign.
        Set(menu, "playerButtons", playerButtons);
        Add<Button>(Obj("All Players", subMenu.transform)).onClick.AddListener(menu.AllPlayers);
        Add<Button>(Obj("Set As Default", subMenu.transform)).onClick.AddListener(menu.SetAsDefault);
        Add<Debug_WeaponAssign>(weaponAssign, "tankList", TankList, "weaponPanel", Obj("Weapon Panel", weaponAssign.transform).transform,
            "weaponBtnPrefab", DebugButton("Weapon Button"), "subMenu", menu);
    }

    /// <summary>
    /// A prefab with a Label text child and a Button on its root, used as the template for both
    /// level and weapon buttons.
    /// </summary>
    private static Button DebugButton(string name)
    {
        GameObject button = EngineLoop.CreatePrefab(name);
        Text("Label", button.transform);
        return Add<Button>(button);
    }

    private static CanvasGroupAlphaAnimator Fader(string name, GameObject parent)
    {
        return Add<CanvasGroupAlphaAnimator>(Obj(name, parent.transform));
    }

    /// <summary>
    /// A text object under parent whose LocalizedText starts with the key "empty".
    /// </summary>
    private static LocalizedText Localized(string name, GameObject parent)
    {
        GameObject text = Text(name, parent.transform).gameObject;
        return Add<LocalizedText>(text, "textKey", "empty");
    }
}
