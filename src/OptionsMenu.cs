/*
 * Drives an options menu. Its custom widgets are seeded from live settings: the gameSettings
 * asset, QualitySettings, Screen, the shared post-processing profile, and the input and network
 * helpers. Their change events write straight back to those settings. Start builds the shadow
 * stage keys, runs MenuSetup and only then SetupListeners, so string-slider changes raised while
 * choices are seeded reach no handler. OpenMenu refreshes shown values through UpdateMenu and
 * decides whether points and health may be edited.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Tanknarok.Localization;
using UnityEngine.Rendering.PostProcessing;
using System;

public class OptionsMenu : MonoBehaviour
{

    [Header("Sound")]
    [SerializeField] private IntSliderCustom masterVolume;
    [SerializeField] private IntSliderCustom musicVolume;
    [SerializeField] private IntSliderCustom sfxVolume;

    /// <summary>
    /// The resolution choices are built in MenuSetup as "width x height" strings; the shadow
    /// slider's choices are the four stage keys from resolutionStage.
    /// </summary>
    [Header("Graphics")]
    [SerializeField] private StringSliderCustom resolution;
    [SerializeField] private BoolMenuButtonCustom fullScreen;
    [SerializeField] private BoolMenuButtonCustom antialiasing;
    [SerializeField] private BoolMenuButtonCustom vsync;
    [SerializeField] private StringSliderCustom shadows;
    [SerializeField] private BoolMenuButtonCustom ambientOcclusion;
    [SerializeField] private BoolMenuButtonCustom bloom;
    [SerializeField] private BoolMenuButtonCustom softParticles;
    [SerializeField] private IntSliderCustom screenShake;

    [Header("Language")]
    [SerializeField] private StringSliderCustom language;

    [Header("Game")]
    [SerializeField] private IntSliderCustom maxPoints;
    [SerializeField] private IntSliderCustom maxHealth;

    [Header("Quit")]
    [SerializeField] private MenuButtonCustom quitToLobby;
    [SerializeField] private MenuButtonCustom quitToDesktop;

    [Header("Game Settings")]
    [SerializeField] private GameSettings gameSettings;
    [SerializeField] private BoolMenuButtonCustom assignControllerToPlayer1;
    [SerializeField]private StringSliderCustom networkRegion;

    [SerializeField] private PostProcessLayer postProcessLayer;

    [Header("Standard Online Settings")]
    [SerializeField] private IntVariable standardHealth;
    [SerializeField] private IntVariable standardPoints;

    public static Action OnQuitToLobby;

    /// <summary>
    /// Shadow stage keys in ascending order None, Low, Medium, High, filled in Start; list order is
    /// slider order, so position 0 is none and 3 is high.
    /// </summary>
    private List<string> resolutionStage = new List<string>();
    /// <summary>
    /// Parallel to the resolution choice strings: entry i is the mode shown as choice i, which lets
    /// OnResolutionChanged index it with the slider position.
    /// </summary>
    private List<Resolution> screenResolutions = new List<Resolution>();

    private bool initialized = false;

    string keyHigh;
    string keyMedium;
    string keyLow;
    string keyNone;

    private void Start()
    {
        // ToString on the enum yields the member name, which StringSliderCustom looks up for its
        // display text and OnShadowsChange compares against.
        keyHigh = LocalizationKey.menu_common_high.ToString();
        keyMedium = LocalizationKey.menu_common_medium.ToString();
        keyLow = LocalizationKey.menu_common_low.ToString();
        keyNone = LocalizationKey.menu_common_none.ToString();

        resolutionStage.Add(keyNone);
        resolutionStage.Add(keyLow);
        resolutionStage.Add(keyMedium);
        resolutionStage.Add(keyHigh);

        // Seeding must come before the listener hookup, otherwise setting initial choices could
        // fire handlers that rewrite settings, e.g. selecting the first network region.
        MenuSetup();
        SetupListeners();
        initialized = true;
    }

    private void SetupListeners()
    {
        // Keeps a repeated call from subscribing every handler a second time, which would run each
        // one twice per change.
        if (initialized)
            return;

        ///GamePlay
        masterVolume.OnValueChanged += OnMasterVolumeChanged;
        musicVolume.OnValueChanged += OnMusicVolumeChanged;
        sfxVolume.OnValueChanged += OnSFXVolumeChanged;

        //GraphicsSettings
        resolution.OnSelectAction += OnResolutionChanged;
        // The resolution slider above listens to OnSelectAction, which StringSliderCustom raises
        // on Deselect, so a new mode is applied once when the widget is left instead of at every
        // step.
        fullScreen.OnValueChanged += OnFullScreenChanged;

        screenShake.OnValueChanged += OnScreenShakeChanged;

        antialiasing.OnValueChanged += OnAntialiasingChanged;
        vsync.OnValueChanged += OnVsyncChange;
        shadows.OnValueChanged += OnShadowsChange;
        ambientOcclusion.OnValueChanged += OnAmbientOcclusionChange;
        bloom.OnValueChanged += OnBloomChange;
        softParticles.OnValueChanged += OnSoftParticlesChange;

        language.OnValueChanged += OnLanguageChanged;

        maxPoints.OnValueChanged += OnMaxPointsChanged;
        maxHealth.OnValueChanged += OnMaxHealthChanged;

        assignControllerToPlayer1.OnValueChanged += OnAssignControllerChanged;

        networkRegion.OnValueChanged += OnNetworkRegionChanged;

        quitToLobby.OnButtonPressed += QuitToLobby;
        quitToDesktop.OnButtonPressed += QuitToDesktop;
    }

    public void MenuSetup()
    {
        //gamePlay
        masterVolume.SetupDefaultVar(gameSettings.masterVolume.Variable);
        musicVolume.SetupDefaultVar(gameSettings.musicVolume.Variable);
        sfxVolume.SetupDefaultVar(gameSettings.sfxVolume.Variable);

        //Graphic settings
        List<string> screenResolutionStrings = new List<string>();
        // Screen.resolutions can list one width and height several times with different refresh
        // rates; e.g. 1920x1080 at 60 and 144 Hz both become "1920 x 1080" and only the first is
        // kept, so strings and screenResolutions stay index-aligned.
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            string resolutionText = Screen.resolutions[i].width.ToString() + " x " + Screen.resolutions[i].height.ToString();
            if (!screenResolutionStrings.Contains(resolutionText))
            {
                screenResolutionStrings.Add(resolutionText);
                screenResolutions.Add(Screen.resolutions[i]);
            }
        }
        // If the current size is not among the choices, SetupSlider leaves the slider position
        // unchanged while the text still shows the current size.
        resolution.SetupChoices(screenResolutionStrings, Screen.width.ToString() + " x " + Screen.height.ToString());

        bool antiAliasingState = QualitySettings.antiAliasing != 0 ? true : false;
        antialiasing.SetupDefaultVar(antiAliasingState);

        bool vsyncState = QualitySettings.vSyncCount != 0 ? true : false;
        vsync.SetupDefaultVar(vsyncState);

        // GetShadowState returns an empty string for an unmatched combination; SetupChoices then
        // stores it, leaves the slider where it is, and UpdateButtonText skips the empty text.
        shadows.SetupChoices(resolutionStage, GetShadowState());
        shadows.Initialize();

        bool ambientState = gameSettings.postProcessingProfile.GetSetting<AmbientOcclusion>().enabled.value;
        ambientOcclusion.SetupDefaultVar(ambientState);

        bool bloomState = gameSettings.postProcessingProfile.GetSetting<Bloom>().enabled.value;
        bloom.SetupDefaultVar(bloomState);

        bool softParticlesState = QualitySettings.softParticles;
        softParticles.SetupDefaultVar(softParticlesState);

        //language
        string currentLanguage = Tanknarok.Localization.Localize.currentLanguage.ToString();
        language.SetupChoices(languages, currentLanguage);

        //game
        screenShake.SetupDefaultVar(gameSettings.screenShake.Variable);
        maxPoints.SetupDefaultVar(gameSettings.maxPoints.Variable);
        maxHealth.SetupDefaultVar(gameSettings.maxHealth.Variable);

        //Toggle controller for player 1
        assignControllerToPlayer1.SetupDefaultVar(InputManager.allowControllerForPlayer1);
        // "undefined" makes SetupChoices select the first region key; UpdateMenu later moves the
        // slider to InitBolt.bestRegion.
        networkRegion.SetupChoices(LocalizeUtils.ConvertKeyListToSTringList(BoltRegions.RegionLocalizationKeys),"undefined");

        fullScreen.SetupDefaultVar(Screen.fullScreen);
    }

    /// <summary>
    /// Maps value to a stage key using thresholds on value itself. With includeNone the step is
    /// 33.33: high needs 100, medium 67, low 34, none exactly 0. Without it the step is 50: high
    /// 100, medium 50, low 0. Values between bands, e.g. 20 with includeNone, yield an empty
    /// string.
    /// </summary>
    private string CalculateResolutionStage(float value, float maxValue, bool includeNone)
    {
        float stage;
        int extra;

        if (includeNone)
        {
            stage = 100f / 3;
            extra = 0;
        }
        else
        {
            stage = 50f;
            extra = -1;
        }

        int part = Mathf.RoundToInt(((value / maxValue) * 100));
        string returnString = "";
        if (value >= Mathf.CeilToInt(stage * (3 + extra)))
        {
            returnString = keyHigh;
        }
        else if (value >= Mathf.CeilToInt(stage * (2 + extra)))
        {
            returnString = keyMedium;
        }
        else if (value >= Mathf.CeilToInt(stage * (1 + extra)))
        {
            returnString = keyLow;
        }
        else if (value == Mathf.CeilToInt(stage * (0 + extra)))
        {
            returnString = keyNone;
        }

        return returnString;
    }

    /// <summary>
    /// Refreshes every shown value, then sets editability. The region is editable only when
    /// InitBolt is running in single-player. In the main or win lobby in single-player, points and
    /// health stay editable and the method returns early. Otherwise both are locked, after standard
    /// values are applied in a networked session that is not single-player.
    /// </summary>
    public void OpenMenu() 
    {
        UpdateMenu();
        networkRegion.Editable = InitBolt.Running && BoltNetwork.IsSinglePlayer;

        if (LevelManager.ActiveTheme == Theme.WINLOBBY || LevelManager.ActiveTheme == Theme.MAINLOBBY)
            if (InitBolt.Running && BoltNetwork.IsSinglePlayer)
            {
                maxPoints.Editable = true;
                maxHealth.Editable = true;
                return;
            }

        if (InitBolt.Running && !BoltNetwork.IsSinglePlayer)
        {
            // Calling the handlers first stores the standard values in gameSettings, so stored and
            // shown values agree.
            OnMaxPointsChanged(standardPoints.Variable);
            OnMaxHealthChanged(standardHealth.Variable);

            maxPoints.SetupDefaultVar(standardPoints.Variable);
            maxHealth.SetupDefaultVar(standardHealth.Variable);
        }

        maxPoints.Editable = false;
        maxHealth.Editable = false;
    }

    /// <summary>
    /// Reloads volume, points, health, region and resolution from their live sources. Handlers are
    /// hooked by now, so if seeding moves the region slider, OnNetworkRegionChanged runs with the
    /// region it was just read from.
    /// </summary>
    public void UpdateMenu()
    {
        masterVolume.SetupDefaultVar(gameSettings.masterVolume.Variable);
        musicVolume.SetupDefaultVar(gameSettings.musicVolume.Variable);
        sfxVolume.SetupDefaultVar(gameSettings.sfxVolume.Variable);

        maxPoints.SetupDefaultVar(gameSettings.maxPoints.Variable);
        maxHealth.SetupDefaultVar(gameSettings.maxHealth.Variable);

        networkRegion.SetupDefaultVar(BoltRegions.GetLocalizationKeyFromRegion(InitBolt.bestRegion).ToString());

        resolution.SetupDefaultVar(Screen.width.ToString() + " x " + Screen.height.ToString());
    }

    /// <summary>
    /// The string argument is ignored; the slider position indexes screenResolutions. Nothing is
    /// applied while windowed. Past that check the third argument of Screen.SetResolution, the
    /// full-screen flag, is false only when fullScreenMode is Windowed.
    /// </summary>
    public void OnResolutionChanged(string value)
    {
        int intValue = resolution.SliderValue;
        if (!Screen.fullScreen)
            return;

        Resolution chosenResolution = screenResolutions[intValue];
        bool windowed = Screen.fullScreen && Screen.fullScreenMode == FullScreenMode.Windowed ? false : true;
        Screen.SetResolution(chosenResolution.width, chosenResolution.height, windowed);
    }

    private void OnScreenShakeChanged(int strength)
    {
        gameSettings.screenShake.Variable = strength;
    }

    /// <summary>
    /// Steps gameSettings.graphics down by one, wrapping below zero (2 to 1, 0 to 2). It then maps
    /// the key to quality level index 0, 1 or 2 and switches ambient occlusion and bloom with it.
    /// keyNone matches no branch.
    /// </summary>
    private void OnGraphicsChanged(string resolution)
    {
        gameSettings.graphics.Variable = (gameSettings.graphics.Variable - 1 < 0 ? 2 : gameSettings.graphics.Variable - 1);

        if (resolution == keyHigh)
        {
            QualitySettings.SetQualityLevel(0);
            OnAmbientOcclusionChange(true);
            OnBloomChange(true);
        }
        else if (resolution == keyMedium)
        {
            QualitySettings.SetQualityLevel(1);
            OnAmbientOcclusionChange(true);
            OnBloomChange(true);
        }
        else if (resolution == keyLow)
        {
            QualitySettings.SetQualityLevel(2);
            OnAmbientOcclusionChange(false);
            OnBloomChange(false);
        }
    }
    private void OnFullScreenChanged(bool fullscreen)
    {
        Screen.fullScreen = fullscreen;
    }

    /// <summary>
    /// On uses 2x MSAA together with the layer's fast approximate antialiasing; off clears both.
    /// </summary>
    public void OnAntialiasingChanged(bool value)
    {
        if (value)
        {
            QualitySettings.antiAliasing = 2;
            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
        }
        else
        {
            QualitySettings.antiAliasing = 0;
            postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
        }
    }
    public void OnVsyncChange(bool value)
    {
        if (value)
            QualitySettings.vSyncCount = 1;
        else
            QualitySettings.vSyncCount = 0;
    }
    /// <summary>
    /// Inverse of GetShadowState: each stage key sets a shadow type and resolution pair; any other
    /// string changes nothing.
    /// </summary>
    public void OnShadowsChange(string value)
    {
        if (value == keyHigh)
        {
            QualitySettings.shadows = ShadowQuality.All;
            QualitySettings.shadowResolution = ShadowResolution.High;
        }
        else if (value == keyMedium)
        {
            QualitySettings.shadows = ShadowQuality.All;
            QualitySettings.shadowResolution = ShadowResolution.Medium;

        }
        else if (value == keyLow)
        {
            QualitySettings.shadows = ShadowQuality.HardOnly;
            QualitySettings.shadowResolution = ShadowResolution.Low;

        }
        else if (value == keyNone)
        {
            QualitySettings.shadows = ShadowQuality.Disable;
            QualitySettings.shadowResolution = ShadowResolution.Low;
        }
    }
    /// <summary>
    /// Returns the key for the four combinations OnShadowsChange produces and an empty string for
    /// any other, e.g. All shadows at VeryHigh resolution.
    /// </summary>
    public string GetShadowState()
    {
        string stage = "";

        if (QualitySettings.shadows == ShadowQuality.All && QualitySettings.shadowResolution == ShadowResolution.High)
        {
            stage = keyHigh;
        }
        else if (QualitySettings.shadows == ShadowQuality.All && QualitySettings.shadowResolution == ShadowResolution.Medium)
        {
            stage = keyMedium;
        }
        else if (QualitySettings.shadows == ShadowQuality.HardOnly && QualitySettings.shadowResolution == ShadowResolution.Low)
        {
            stage = keyLow;
        }
        else if (QualitySettings.shadows == ShadowQuality.Disable && QualitySettings.shadowResolution == ShadowResolution.Low)
        {
            stage = keyNone;
        }

        return stage;
    }

    public void OnAmbientOcclusionChange(bool value)
    {
        gameSettings.postProcessingProfile.GetSetting<AmbientOcclusion>().enabled.value = value;
    }

    public void OnBloomChange(bool value)
    {
        gameSettings.postProcessingProfile.GetSetting<Bloom>().enabled.value = value;
    }

    public void OnSoftParticlesChange(bool value)
    {
        QualitySettings.softParticles = value;
    }

    /// <summary>
    /// The choice is parsed as a SystemLanguage member name, so languages entries must match those
    /// names; an unparseable choice keeps the language, yet PlayerLanguage is still set to the
    /// current one.
    /// </summary>
    public void OnLanguageChanged(string language)
    {
        SystemLanguage newLanguage;
        if (Enum.TryParse(language, out newLanguage))
            Localize.ChangeLanguage(newLanguage);
        LocalizeUtils.PlayerLanguage = Localize.currentLanguage;
    }

    public void OnMaxPointsChanged(int value)
    {
        gameSettings.maxPoints.Variable = value;
    }

    public void OnMaxHealthChanged(int value)
    {
        gameSettings.maxHealth.Variable = value;
    }

    public void OnScreenShakeToggled(int value)
    {
        gameSettings.screenShake.Variable = value;
    }

    public void OnAssignControllerChanged(bool value)
    {
        Debug.Log("Toggle " + value);
        InputManager.ToggleAllowControllerForPlayer1(value);
    }

    /// <summary>
    /// The choice is a LocalizationKey member name; a string that does not parse leaves the region
    /// unchanged.
    /// </summary>
    private void OnNetworkRegionChanged(string regionLocaizationKey)
    {
        LocalizationKey networkRegionKey;

        if (Enum.TryParse(regionLocaizationKey, out networkRegionKey))
            InitBolt.ChangeBestRegion(BoltRegions.GetRegionFromLocalizationKey(networkRegionKey));
    }

    public void OnMasterVolumeChanged(int value)
    {
        gameSettings.masterVolume.Variable = value;
    }
    public void OnMusicVolumeChanged(int value)
    {
        gameSettings.musicVolume.Variable = value;
    }
    public void OnSFXVolumeChanged(int value)
    {
        gameSettings.sfxVolume.Variable = value;
    }

    public void OnPowerupUIToggled(bool value)
    {
        gameSettings.powerupUI.Variable = value;
    }

    public void OnHealthUIToggled(bool value)
    {
        gameSettings.healthUI.Variable = value;
    }

    /// <summary>
    /// Logs only when the GENERAL category is active; with no subscriber the event call does
    /// nothing.
    /// </summary>
    public void QuitToLobby()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            Debug.Log("Quit to Lobby");
        OnQuitToLobby?.Invoke();
    }
    public void QuitToDesktop()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            Debug.Log("Quit to Dekstop");
        Application.Quit();
    }

    /// <summary>
    /// Field initializers run before Start, so this list is ready when MenuSetup hands it to the
    /// language slider.
    /// </summary>
    private List<string> languages = new List<string>()
    {
        "English",
        "Norwegian"
    };
}
