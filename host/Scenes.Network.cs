/*
 * Builds the network side of the lobby scene. CreateNetworkAssets makes the shared simulation,
 * seed and game-settings assets and stores them in static fields. BuildNetwork reads those fields,
 * so CreateNetworkAssets must run first. BuildNetwork then puts network listeners on InitBolt, on
 * the game manager and on managers already in the scene, and wires the simulated ping and loss
 * controls. It also builds the wait-to-join panel, the connection and room-ID texts, the session
 * lever and the lobby views with their mode pads. Several steps look up components added earlier
 * in the same method, so the order of the adds matters.
 */
using System.Collections.Generic;
using Tanknarok.Localization;
using Tanknarok.Network;
using Tanknarok.Stats;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The network part of "Lobby Intro": the network listeners beside the managers they sync, the
/// lobby's mode pads with the network menu and room-code entry, and the connection texts.
/// </summary>
public static partial class Scenes
{
    /// <summary>
    /// The same asset goes to InitBolt and to the Ping control built in BuildNetwork, so both hold
    /// one shared object; simulatedPacketLoss is shared the same way with the Loss control.
    /// </summary>
    private static IntVariable simulatedPing;
    private static FloatVariable simulatedPacketLoss;
    /// <summary>
    /// Starts as an empty list and, like seedIndex, is handed only to Network_InitializeSeeds.
    /// </summary>
    private static IntVariableList orbitalSeeds;
    private static IntVariable seedIndex;
    private static GameSettings gameSettings;

    /// <summary>
    /// Every field set here is read in BuildNetwork and stays null until this runs, so this must be
    /// called first.
    /// </summary>
    private static void CreateNetworkAssets()
    {
        simulatedPing = Asset<IntVariable>(null);
        simulatedPacketLoss = Asset<FloatVariable>(null);
        orbitalSeeds = Asset<IntVariableList>(null, "variable", new List<int>());
        seedIndex = Asset<IntVariable>(null);
        // The options menu is the only receiver of these settings; they start from the scene's max
        // score and max health.
        gameSettings = Asset<GameSettings>(null, "maxPoints", MaxScore, "maxHealth", maxHealth);
    }

    // The tank's health, honk and weapon sync.
    private static void AddTankNetwork(GameObject tank)
    {
        Add<Network_TankBehaviour>(tank);
        Add<Network_TankShooting>(tank);
    }

    /// <summary>
    /// Find throws if no CountdownUI, ReadyUpManager, ColorMenu, ObjectPoolManager, TankSpawner or
    /// Network_WaitToJoinScreen exists anywhere in the scene, inactive objects included.
    /// </summary>
    private static void BuildNetwork(GameObject ui, GameObject initBolt, GameObject gameManager, GameObject network)
    {
        Set(initBolt.GetComponent<InitBolt>(), "simulatedPing", simulatedPing, "simulatedPacketLoss", simulatedPacketLoss);
        Set(initBolt.GetComponent<Network_RegionManager>(), "playerCount", Text("Online Player Count", network.transform),
            "debug_PlayersOnline", Text("Debug Players Online", ui.transform));
        Add<Network_HostMigration>(initBolt, "tanks", TankList);
        Add<Network_ScoreManager>(gameManager);
        // Each Find places the network listener on the same object as the manager it syncs.
        Add<Network_Counter>(Find<CountdownUI>().gameObject);
        Add<Network_ReadyUp>(Find<ReadyUpManager>().gameObject, "tankList", TankList);
        Add<Network_ColorMenu>(Find<ColorMenu>().gameObject, "tankList", TankList);
        Add<Network_ObjectPoolManager>(Find<ObjectPoolManager>().gameObject);
        Add<Network_TankSpawner>(Find<TankSpawner>().gameObject);

        // This must follow the adds above, because it looks up the score manager, colour menu,
        // tank spawner and host migration they created. The level-manager callbacks and the pop-up
        // manager are added here and passed on in the same call.
        Set(initBolt.GetComponent<Network_ConnectionManager>(), "levelManager", Add<Network_LevelManagerCallbacks>(network),
            "scoreManager", gameManager.GetComponent<Network_ScoreManager>(), "colorMenu", Find<Network_ColorMenu>(),
            "tankSpawner", Find<Network_TankSpawner>(), "hostMigration", initBolt.GetComponent<Network_HostMigration>(),
            "newPlayerPopUpManager", Add<Network_NewPlayerPopUpManager>(network));
        Add<Network_LevelManagerController>(network);
        Add<Network_ConnectionStatus>(network);
        Add<Network_TimeoutManager>(network, "gameManager", gameManager.GetComponent<GameManager>());
        Add<Network_InitializeSeeds>(network, "orbitalSeeds", orbitalSeeds, "seedIndex", seedIndex);
        Add<Network_OptionsMenu>(network, "gameSettings", gameSettings);
        Add<Network_PingOverview>(network, "tankList", TankList);
        Add<Network_VersionCheck>(network);
        Add<Network_Stats_Weapon>(network);
        GameObject simulation = Obj("Simulated Ping And Loss", ui.transform);
        // The Ping and Loss controls each get a slider and an input field under them from
        // SimulationControls.
        Network_SimulatedPing ping = Add<Network_SimulatedPing>(Obj("Ping", simulation.transform), "value", simulatedPing);
        Network_SimulatedPacketLoss loss = Add<Network_SimulatedPacketLoss>(Obj("Loss", simulation.transform), "value", simulatedPacketLoss);
        // SimulationControls hands the Slider to the first callback and the TMP_InputField to the
        // second, so each cast matches the SetValue overload it calls.
        SimulationControls(ping, value => ping.SetValue((Slider)value), value => ping.SetValue((TMPro.TMP_InputField)value));
        SimulationControls(loss, value => loss.SetValue((Slider)value), value => loss.SetValue((TMPro.TMP_InputField)value));

        // The wait-to-join screen's background and the panel it shows for each tank.
        Network_WaitToJoinScreen waitScreen = Find<Network_WaitToJoinScreen>();
        // Transform.Find returns null when the wait screen has no child named "Visual", and
        // reading .gameObject then throws.
        Add<Image>(waitScreen.transform.Find("Visual").gameObject);
        GameObject panel = EngineLoop.CreatePrefab("Info Panel");
        // Each panel shows health as two images: a green one for health left and a red one for
        // health lost.
        Set(waitScreen, "infoPanelPrefab", Add<Network_InfoPanel>(panel, "playerText", Text("Player", panel.transform),
            "scoreText", Text("Score", panel.transform), "healthGreenImage", Add<Image>(Obj("Health", panel.transform)),
            "healthRedImage", Add<Image>(Obj("Health Lost", panel.transform))));

        GameObject status = Obj("Connection Status", ui.transform);
        Add<Network_ConnectionStatusUI>(status, "lostServerConnectionIndicator", Add<CanvasGroupAlphaAnimator>(Obj("Lost Host", status.transform)),
            "lostInternetIndicator", Add<CanvasGroupAlphaAnimator>(Obj("Lost Internet", status.transform)));
        GameObject info = Obj("Network Info", ui.transform);
        GameObject infoText = Obj("Network Info Text", info.transform);
        Add<TMPro.TextMeshProUGUI>(infoText);
        Add<CanvasGroupAlphaAnimator>(infoText);
        // Localized gives the info text a LocalizedText with an empty key.
        Add<InitBoltUI>(info, "textInfo", Localized(infoText), "startServerChoicePopup", Add<Animator>(Obj("Start Server Popup", info.transform)),
            "retryIDChoicePopup", Add<Animator>(Obj("Retry ID Popup", info.transform)), "loadingGear", Add<CanvasGroupAlphaAnimator>(Obj("Loading Gear", info.transform)));
        Add<Network_SearchTimer>(info, "timerText", Text("Search Timer", info.transform), "canvasGroup", Add<CanvasGroupAlphaAnimator>(Obj("Search Group", info.transform)));
        GameObject roomId = Obj("Room ID", ui.transform);
        Add<Animator>(roomId);
        // Only the region text is localized; the room ID text stays plain.
        Add<RoomIDInfo>(roomId, "idText", Text("Room ID Text", roomId.transform), "regionText", Localized(Text("Region Text", roomId.transform).gameObject));

        // The lobby views: the local one holds the pad into the online lobby, the online one the
        // pads of the online modes and the pad back. From player one's spawn (-6, 0, -4) the
        // first pad of each view lies straight ahead.
        GameObject empty = Obj("Empty Lobby", network.transform);
        GameObject local = Obj("Local Lobby", network.transform);
        GameObject online = Obj("Online Lobby", network.transform);
        // The online session's lobby shows the session privacy lever while online; shots of
        // player one pull it.
        GameObject lever = Obj("Session Privacy Lever", empty.transform);
        GameObject handle = Obj("Lever", lever.transform);
        // The handle starts tilted 30 degrees about z.
        handle.transform.rotation = Quaternion.Euler(0, 0, 30);
        Add<BoxCollider>(handle);
        Add<InteractableCollider>(handle);
        handle.layer = LayerMask.NameToLayer("InteractableCollider");
        // Rotation and heat-up share one curve. The Yes and No texts use white when selected and
        // gray when not.
        Add<SessionSwitch>(lever, "rotationCurve", curve, "heatupCurve", curve, "lever", handle.transform,
            "motorShake", Add<MotorShake>(lever), "yesText", Text("Yes", lever.transform), "noText", Text("No", lever.transform),
            "selectedColor", Color.white, "deselectedColor", Color.gray, "icTrigger", Add<IC_GeneralTrigger>(handle));
        Add<OnlineLobbyFunctionality>(empty, "sessionPrivacyToggle", lever);

        Add<Network_SessionManager>(initBolt);
        Add<BoltEntityLoadingCallbacks>(network);

        GameObject entry = Obj("Room Code Entry", ui.transform);
        Add<NumberInputFieldManager>(entry, "inputField", Add<InputField>(Obj("Room Code Field", entry.transform)));
        // IDPuncher takes the NumberInputFieldManager added just above, so the room code entry has
        // to be built before this call.
        Add<IngameNetworkMenu>(network, "emptyLobbyParent", empty, "localLobbyParent", local, "onlineLobbyParent", online,
            "IDPuncher", entry.GetComponent<NumberInputFieldManager>(), "tankList", TankList, "initBolt", initBolt.GetComponent<InitBolt>(),
            "modeSelectors", new List<Network_ModeSelection>
            {
                Pad(local, Network_ModeSelection.SelectionMode.ENTERONLINELOBBY, new Vector3(-6, 0, 0)),
                Pad(online, Network_ModeSelection.SelectionMode.SERVER, new Vector3(-6, 0, 0)),
                Pad(online, Network_ModeSelection.SelectionMode.QUICK, new Vector3(-2, 0, 0)),
                Pad(online, Network_ModeSelection.SelectionMode.CODE, new Vector3(-1, 0, -4)),
                Pad(online, Network_ModeSelection.SelectionMode.ENTERLOCALLOBBBY, new Vector3(4, 0, -4))
            });
    }

    // A mode pad: the outer area switches the hologram on, standing in the inner trigger selects
    // the mode. The pads here are not gated on internet, so every mode can be tried.
    private static Network_ModeSelection Pad(GameObject view, Network_ModeSelection.SelectionMode mode, Vector3 position)
    {
        // Concatenating the enum writes its name, for example "QUICK Pad".
        GameObject pad = Obj(mode + " Pad", view.transform);
        pad.transform.position = position;
        GameObject hologram = Obj("Hologram", pad.transform);
        Add<FMODUnity.StudioEventEmitter>(hologram);
        // Both triggers are spheres on the pad's centre, with radius 1.5 inside radius 3. A tank 2
        // units from the centre is in the activation area only, so it is in the outer area but not
        // in the selection trigger.
        return Add<Network_ModeSelection>(pad, "mode", mode, "dependsOnInternetConnection", false, "hologram", Add<ParticleSystem>(hologram),
            "trigger", PadArea(pad, "Selection Trigger", 1.5f), "activationTrigger", PadArea(pad, "Activation Area", 3f),
            "animator", Add<Animator>(pad), "noInternetIndicator", Add<ParticleSystem>(Obj("No Internet", pad.transform)));
    }

    // A simulation setting's slider and field, each handing itself to the setting when changed.
    private static void SimulationControls(MonoBehaviour setting, System.Action<Object> slid, System.Action<Object> typed)
    {
        Slider slider = Add<Slider>(Obj("Slider", setting.transform));
        TMPro.TMP_InputField field = Add<TMPro.TMP_InputField>(Obj("Field", setting.transform));
        // The float is ignored and the slider itself is passed on.
        slider.onValueChanged.AddListener(value => slid(slider));
        // A typed value reaches the setting only when the field loses focus, not on each
        // keystroke.
        field.onDeselect.AddListener(text => typed(field));
        Set(setting, "slider", slider, "inputField", field);
    }

    private static InteractableCollider PadArea(GameObject pad, string name, float radius)
    {
        GameObject area = Obj(name, pad.transform);
        // This puts the sphere's centre on the pad, so a pad's two areas are concentric.
        area.transform.position = pad.transform.position;
        SphereCollider sphere = Add<SphereCollider>(area);
        sphere.isTrigger = true;
        sphere.radius = radius;
        return Add<InteractableCollider>(area);
    }

    // Unity gives a serialized string field "", not null.
    private static LocalizedText Localized(GameObject text)
    {
        return Add<LocalizedText>(text, "textKey", "");
    }

    // A component of the scene being built, its object still inactive.
    private static T Find<T>() where T : Object
    {
        // Passing true includes inactive objects. Indexing [0] throws IndexOutOfRangeException
        // when none exists, and with several matches the one returned depends on Unity's search
        // order.
        return Object.FindObjectsOfType<T>(true)[0];
    }
}
