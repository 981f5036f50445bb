/*
 * Runs the round-by-round level flow of a match. It indexes level text assets per theme from
 * Resources, picks themes and levels at random, parses the chosen level and builds it under one of
 * two alternating parent transforms, and sends the end of a match back to a lobby. Switching
 * themes takes two steps: ChooseNextTheme or PreloadThemeAssets fills nextLoadedEntities for the
 * coming theme, usually asynchronously, and later ChangeTheme or ForceloadTheme copies that list
 * into loadedEntities and activates the theme. LoadNextLevel is the normal entry point. It marks
 * the manager LOADING, then either runs LoadLevelData, ChangeLevel and LoadLevelWithTextAsset
 * followed by the LevelTransition coroutine, or runs the LobbyTransition coroutine once the max
 * score is reached. Static fields hold the active theme, the current and previous level and the
 * repeat flags, so static queries and toggles work without an instance, and delegates announce
 * each stage to other systems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
  #region Variables
  /// <summary>
  /// Singleton flag. The first instance sets it in Initialize, and only that instance clears it in
  /// OnDestroy, so a duplicate that destroys itself leaves it set.
  /// </summary>
  public static bool hasBeenCreated = false;
  private bool isOriginal;
  /// <summary>
  /// Set to LOADING by LoadNextLevel and back to IDLE by FinishLevelLoadSequence or at the end of
  /// LobbyTransition; while it is LOADING, LoadNextLevel returns at once.
  /// </summary>
  private State state;
  /// <summary>
  /// ResetLevelManager reads this: any value other than DONE means a transition was cut off and the
  /// glitch effect may still be on.
  /// </summary>
  private TransitionState transitionState = TransitionState.DONE;
  /// <summary>
  /// Levels of the active theme not yet played in the current cycle. ChangeLevel removes each
  /// played level and refills the list from the theme when it runs empty.
  /// </summary>
  private List<TextAsset> currentLevelLoop = new List<TextAsset>();

  [Header("Settings")]
  [SerializeField] private int roundsPerTheme = 4;

  /// <summary>
  /// Holds only non-lobby themes whose Resources folder has at least one level asset;
  /// themesDictionary indexes the same objects by enum value.
  /// </summary>
  private List<ThemeData> themes = new List<ThemeData>();
  private Dictionary<Theme, ThemeData> themesDictionary = new Dictionary<Theme, ThemeData>();
  private List<string> prefabPaths = new List<string>();
  /// <summary>
  /// Entity prefabs of the active theme, passed to InitLevel. Each theme activation replaces this
  /// list with a copy of nextLoadedEntities.
  /// </summary>
  private List<LevelEntity> loadedEntities = new List<LevelEntity>();
  /// <summary>
  /// Common entities loaded once in Initialize and given to every level together with the theme's
  /// own entities.
  /// </summary>
  private List<LevelEntity> loadedCommons = new List<LevelEntity>();
  private List<string> loadedPaths = new List<string>();
  /// <summary>
  /// Entity prefabs of the theme being preloaded. Other code only ever receives copies of this
  /// list, so a new preload can clear it without emptying loadedEntities.
  /// </summary>
  private List<LevelEntity> nextLoadedEntities = new List<LevelEntity>();

  [Header("Lobby Geometry/Functionality")]
  [SerializeField] private LobbyBehaviour lobbyBehaviour;
  [SerializeField] private Transform lobbySpawnpoints;

  /// <summary>
  /// Ambient and fog snapshot taken from the scene in Initialize and written back in
  /// LobbyTransition.
  /// </summary>
  private LightSettings lobbyLightSettings;

  #region Delegates
  public Action<Theme> OnLoadNewScene;
  public Action<Theme> OnSceneLoaded;
  public Action OnThemePreloadDone;
  public Action OnThemePreloadStart;
  public Action OnDebugForceLoadLevelBegin;
  public static Action<Theme, string, Theme> OnDebugForceLoadLevelEnd;
  public static Action<Theme, string> OnLoadNewSceneStatic;
  public static Action<Theme, string> OnLevelFinishLoading;
  public static Action OnLevelUnloaded;
  public static Action<Theme> OnThemeChanged;
  public static Action OnLevelLoadSequenceDone;
  public static Action OnInstantiateLevel;

  #endregion

  #region Properties
  public bool IsLoading => state == State.LOADING;
  public Theme CurrentTheme => activeTheme.Theme;
  /// <summary>
  /// Static so that InLobby, ActiveTheme and the repeat toggles can read it; it stays null until
  /// Initialize runs.
  /// </summary>
  private static ThemeData activeTheme = null;
  /// <summary>
  /// Last level chosen. It is kept across theme changes so that ChangeLevel can leave it out of the
  /// next pick.
  /// </summary>
  private static TextAsset levelToLoad = null;
  public static string CurrentLevel { get; set; }
  public string LevelToLoad => levelToLoad.name;

  /// <summary>
  /// Position in the cycle from 0 to roundsPerTheme - 1. When it is 0, the next LoadLevelData may
  /// switch theme.
  /// </summary>
  private int levelIndex;
  private static TextAsset previousLevel = null;

  [Header("Seed Variables")]
  [SerializeField] private IntVariable powerupSeed;
  [SerializeField] private IntVariable entitySeed;
  #endregion

  public int PowerupSeed
  {
    get { return powerupSeed.Variable; }
    set { powerupSeed.Variable = value; }
  }

  public int EntitySeed
  {
    get { return entitySeed.Variable; }
    set { entitySeed.Variable = value; }
  }

  private ThemeData lobbyTheme;
  private ThemeData introTheme;

  public ThemeData NewTheme { get; set; }
  /// <summary>
  /// previousTheme is the theme that was active before the last real theme switch.
  /// previousLevelTheme is the theme of the level shown before the current load, and it decides
  /// between OnRoundOver and OnMatchStarted.
  /// </summary>
  private ThemeData previousTheme;
  private Theme previousLevelTheme;

  private LevelData currentLevelData;
  public static Theme PreloadedTheme { get { return preloadedTheme; } }
  private static Theme preloadedTheme = Theme.MAINLOBBY;
  /// <summary>
  /// The repeat state is set only by ToggleRepeatLevel and ToggleRepeatTheme, and is read by
  /// LoadLevelData and ChangeLevel.
  /// </summary>
  private static bool repeatLevel = false;
  private static bool repeatTheme = false;

  private static TextAsset repeatedLevel = null;

  /// <summary>
  /// Index of the levelGeometry parent that holds the current level; InstantiateLevel flips it
  /// between 0 and 1.
  /// </summary>
  private int index = 0;
  private static Theme repeatedTheme;

  public static Action OnMatchStarted;
  public static Action OnRoundOver;
  public static Action OnMatchOver;
  public static Action OnResetLevelManager;

  private Transform[] levelGeometry = new Transform[2];

  #endregion

  #region Static Methods

  /// <summary>
  /// Before any level has been recorded, this logs an error and returns the literal text "null".
  /// </summary>
  public static string GetNameOfPreviousLevel()
  {
    if (previousLevel == null)
    {
      Debug.LogError("NullReferenceExeption when getting previous level name");
      return "null";
    }
    else
    {
      return previousLevel.name;
    }
  }

  /// <summary>
  /// Returns MAINLOBBY while activeTheme is still unset, before Initialize.
  /// </summary>
  public static Theme ActiveTheme
  {
    get
    {
      if (activeTheme == null)
      {
        return Theme.MAINLOBBY;
      }
      return activeTheme.Theme;
    }
  }

  #endregion

  /// <summary>
  /// Only the instance that claimed the singleton clears the flag, so a destroyed duplicate cannot
  /// let a third instance initialize.
  /// </summary>
  private void OnDestroy()
  {
    if (isOriginal)
      hasBeenCreated = false;
  }

  /// <summary>
  /// A second instance destroys itself and returns without running the rest of this method.
  /// </summary>
  public void Initialize()
  {
    if (hasBeenCreated)
    {
      Destroy(gameObject);
      return;
    }
    else
    {
      hasBeenCreated = true;
      isOriginal = true;
    }

    TanknarokProfiler.BeginSample("LevelManager.Initialize() - sample");

    // Both transitions use this effect, so Camera.main must have a CameraScreenFXBehaviour when
    // Initialize runs.
    cameraFX = Camera.main.GetComponent<CameraScreenFXBehaviour>();

    state = State.IDLE;

    // Two empty parents at the origin. InstantiateLevel alternates between them, so a new level is
    // built under a different parent from the one whose children were just queued for destruction.
    levelGeometry = new Transform[2];
    for (int i = 0; i < 2; i++)
    {
      Transform t = new GameObject().transform;
      t.position = Vector3.zero;
      t.rotation = Quaternion.Euler(0, 0, 0);
      t.localScale = Vector3.one;
      t.name = "LevelGeometry[" + i + "]";

      levelGeometry[i] = t;

    }
    // The lobby ThemeData objects have no level lists and are never added to themes, so
    // ChooseNextTheme cannot pick them.
    introTheme = new ThemeData(Theme.MAINLOBBY, null);
    lobbyTheme = new ThemeData(Theme.WINLOBBY, null);
    SetActiveTheme(introTheme);
    // previousLevelTheme starts as a lobby value, so the first LevelTransition raises
    // OnMatchStarted rather than OnRoundOver.
    previousLevelTheme = activeTheme.Theme;

    lobbyBehaviour.SetLobbyType(activeTheme.Theme);
    OnThemeChanged?.Invoke(activeTheme.Theme);

    lobbyLightSettings = new LightSettings();
    lobbyLightSettings.GetLightSettingsFromCurrentScene();

    // The two lobby values are skipped because they have no level folders.
    foreach (Theme theme in Enum.GetValues(typeof(Theme)))
    {
      if (theme != Theme.MAINLOBBY && theme != Theme.WINLOBBY)
      {
        CategorizeLevelsWithinTheme(theme);
      }
    }

    LoadThemeFolder("Common");
    // Starts preloading the first theme's entities so that they are ready when play first leaves
    // the lobby.
    ChooseNextTheme();
    TanknarokProfiler.EndSample();

  }

  /// <summary>
  /// A theme whose folder holds no TextAsset is never registered, so ChooseNextTheme and
  /// PreloadThemeAssets never select it.
  /// </summary>
  private void CategorizeLevelsWithinTheme(Theme theme)
  {

    TanknarokProfiler.BeginSample("CategorizeLevelsWithinTheme() - sample");
    var levels = Resources.LoadAll("EditorLevels/" + theme.ToString(), typeof(TextAsset));
    if (levels.Length == 0) { return; }

    List<TextAsset> collectLevels = new List<TextAsset>();

    foreach (var item in levels)
    {
      TextAsset level = (TextAsset)item;
      // Levels whose names start with an underscore are left out of the playable list.
      if (level.name[0] != '_')
      {
        collectLevels.Add(level);
      }
    }
    ThemeData themeData = new ThemeData(theme, collectLevels);
    themes.Add(themeData);
    themesDictionary.Add(themeData.Theme, themeData);
    TanknarokProfiler.EndSample();

  }

  /// <summary>
  /// Entry point between rounds. The LOADING guard drops any call made before the previous sequence
  /// has finished.
  /// </summary>
  public void LoadNextLevel(bool maxScoreReached, bool showVisuals = true)
  {
    if (state == State.LOADING) { return; }

    state = State.LOADING;

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("LEVEL MANAGER -> LoadNextLevel"); }

    // Recorded before LoadLevelData can switch theme, so LevelTransition compares against the
    // theme that was actually on screen.
    previousLevelTheme = activeTheme.Theme;

    if (levelToLoad != null)
    {
      previousLevel = levelToLoad;
    }

    TransitionToNextLevel(maxScoreReached, showVisuals);
  }

  private void TransitionToNextLevel(bool maxScoreReached, bool showVisuals)
  {
    if (maxScoreReached)
    {
      if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
      {
        Debug.Log("<color=blue>Max score reached</color>");
      }

      StartCoroutine(LobbyTransition(Theme.WINLOBBY, showVisuals));
    }
    else
    {
      // Runs synchronously, so levelToLoad and currentLevelData are ready before the coroutine's
      // first line runs.
      LoadLevelData();
      StartCoroutine(LevelTransition(showVisuals));
    }
  }

  /// <summary>
  /// Picks at random among the registered themes, leaving out the active one when there is a
  /// choice. Example: themes A, B and C with B active gives {A, C}. With a single theme, that theme
  /// is picked again.
  /// </summary>
  public void ChooseNextTheme()
  {
    List<ThemeData> themesCopy = new List<ThemeData>(themes);

    if (themesCopy.Contains(activeTheme) && themesCopy.Count > 1)
    {
      themesCopy.Remove(activeTheme);
    }

    // Reseeds Unity's global generator with the current second, 0 to 59. Later Random.Range calls,
    // such as the level pick and the network seeds, continue from this seed.
    UnityEngine.Random.InitState(System.DateTime.Now.Second);
    int index = UnityEngine.Random.Range(0, themesCopy.Count);

    NewTheme = themesCopy[index];

    PreloadThemeAssets(NewTheme.Theme);
  }

  /// <summary>
  /// Themes that are not registered, including both lobbies, are ignored and NewTheme stays as it
  /// was. The coroutine runs inside StartCoroutine up to its first yield, so nextLoadedEntities is
  /// cleared only after the path file has loaded.
  /// </summary>
  public void PreloadThemeAssets(Theme theme)
  {
    TanknarokProfiler.BeginSample("PreloadThemeAssets() - sample");
    if (themesDictionary.TryGetValue(theme, out ThemeData themeData))
    {
      NewTheme = themeData;
      StartCoroutine(PreloadLoadThemeFolderAsync(NewTheme.Theme));
      preloadedTheme = NewTheme.Theme;
      OnThemePreloadStart?.Invoke();
    }
    TanknarokProfiler.EndSample();
  }

  /// <summary>
  /// Loads currentTheme's entity list synchronously and activates it through ChangeTheme, then
  /// starts an asynchronous preload of nextTheme. The copy in ChangeTheme happens before that
  /// preload clears nextLoadedEntities.
  /// </summary>
  public void LoadChangeAndPreloadNextTheme(Theme currentTheme, Theme nextTheme)
  {
    TextAsset textAsset = Resources.Load<TextAsset>("StoredAssetPaths/" + currentTheme.ToString() + "Assets");
    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Preloading " + textAsset.name); }

    string json = textAsset.text;

    JsonSerializerSettings settings = null;

    settings = new JsonSerializerSettings()
    {
      TypeNameHandling = TypeNameHandling.Auto,
      ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };
    loadedPaths = JsonConvert.DeserializeObject<List<string>>(json, settings);

    nextLoadedEntities.Clear();

    foreach (string entityPath in loadedPaths)
    {
      string[] stringSplitComment = entityPath.Split('/');
      string _comment = "";
      // Drops the first two path segments and, on the next lines, everything from the first dot
      // onward, giving the same result as SplitPath.
      for (int i = 2; i < stringSplitComment.Length; i++)
      {
        if (i != 2)
        {
          _comment += "/";
        }
        _comment += stringSplitComment[i];

      }

      LevelEntity prefabEntity = Resources.Load<LevelEntity>(_comment.Split('.')[0]);


      nextLoadedEntities.Add(prefabEntity);
    }

    // If currentTheme is not registered, NewTheme keeps its old value, yet the entity list just
    // loaded still belongs to currentTheme.
    if (themesDictionary.TryGetValue(currentTheme, out ThemeData themeData))
    {
      NewTheme = themeData;
    }

    ChangeTheme();

    PreloadThemeAssets(nextTheme);

  }

  /// <summary>
  /// Always copies the preloaded entities. Only when NewTheme differs from the active theme does it
  /// record previousTheme, reset the level loop and raise OnThemeChanged.
  /// </summary>
  public void ChangeTheme()
  {
    if (themes.Count > 0 || !themes.Contains(activeTheme))
    {
      loadedEntities.Clear();

      // A copy, not the same list, so later preloads that clear nextLoadedEntities leave the
      // active entities intact.
      loadedEntities = new List<LevelEntity>(nextLoadedEntities);
      if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Loaded theme: " + activeTheme.Theme.ToString()); }

      if (NewTheme != activeTheme)
      {
        previousTheme = activeTheme;
        SetActiveTheme(NewTheme);
        currentLevelLoop = new List<TextAsset>(activeTheme.Levels);

        OnThemeChanged?.Invoke(activeTheme.Theme);

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
        {
          Debug.Log("Theme changed from " + previousTheme.Theme + " to " + activeTheme.Theme);
        }
      }
    }
  }

  /// <summary>
  /// A non-null argument is used as is. Otherwise repeat mode reloads repeatedLevel, or a random
  /// unplayed level of the active theme is picked.
  /// </summary>
  private void ChangeLevel(TextAsset level = null)
  {
    if (level == null && repeatedLevel != null && repeatLevel)
    {
      if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("<color=yellow>Replay same level</color>"); }

      LoadLevelWithTextAsset(repeatedLevel);
      return;
    }

    if (level == null)
    {
      if (levelToLoad != null)
      {
        // Example: the theme has levels A, B and C and A was played. The loop becomes {B, C}. When
        // the loop is empty after C, it refills to {A, B, C} and C is removed, so outside repeat
        // mode no level plays twice in a row unless the theme has only one.
        if (currentLevelLoop.Contains(levelToLoad))
        {
          currentLevelLoop.Remove(levelToLoad);
        }
      }

      if (currentLevelLoop.Count == 0)
      {
        currentLevelLoop = new List<TextAsset>(activeTheme.Levels);
        if (currentLevelLoop.Count > 1)
        {
          if (currentLevelLoop.Contains(levelToLoad))
          {
            currentLevelLoop.Remove(levelToLoad);
          }
        }
      }

      levelToLoad = currentLevelLoop[UnityEngine.Random.Range(0, currentLevelLoop.Count)];
      if (levelToLoad == null)
      {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("<color=red> currentLevel == </color><color=blue>NULL</color>"); }
      }
    }
    else
    {
      levelToLoad = level;
    }

    LoadLevelWithTextAsset(levelToLoad);
  }

  /// <summary>
  /// The name is resolved against the active theme's folder, not the folder of the theme the level
  /// came from.
  /// </summary>
  public void LoadLevelWithLevelName(string levelName)
  {
    var levelPath = GetLevelPath(levelName);
    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
    {
      Debug.Log("Load level from: <color=blue>" + levelPath + "</color>");
    }

    LoadLevelWithLevelPath(levelPath);

  }

  /// <summary>
  /// Example: levelName "Arena1" gives "EditorLevels/&lt;active theme&gt;/Arena1", a path relative
  /// to a Resources folder.
  /// </summary>
  public string GetLevelPath(string levelName)
  {
    return "EditorLevels/" + activeTheme.Theme.ToString() + "/" + levelName;
  }

  /// <summary>
  /// Skips ChangeLevel and leaves state unchanged, so the level loop is not advanced.
  /// </summary>
  public void LoadLevelWithLevelPath(string levelPath)
  {
    if (levelToLoad != null)
    {
      previousLevel = levelToLoad;
    }
    levelToLoad = Resources.Load<TextAsset>(levelPath);
    LoadLevelWithTextAsset(levelToLoad);
    // The coroutine runs up to its first yield inside StartCoroutine, so it reads
    // previousLevelTheme before the next line updates it.
    StartCoroutine(LevelTransition());
    previousLevelTheme = activeTheme.Theme;

  }

  /// <summary>
  /// Changes only activeTheme. Entities, level loop, levelIndex and OnThemeChanged are untouched,
  /// and an unknown theme has no effect.
  /// </summary>
  public void ForceTheme(Theme newTheme)
  {
    foreach (ThemeData themeData in themes)
    {
      if (themeData.Theme == newTheme)
      {
        SetActiveTheme(themeData);
      }
    }
  }

  public void LoadLevelWithTextAsset(TextAsset assetToLoad)
  {
    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
    {
      Debug.Log("Log message");
    }

    LevelEntityParser levelEntityParser = new LevelEntityParser();

    if (assetToLoad == null)
    {
      if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.LogWarning("AssetToLoad is null"); }
    }

    // Parses into currentLevelData by reference; InstantiateLevel builds the scene from it later.
    levelEntityParser.Load(ref currentLevelData, assetToLoad.text);

    CurrentLevel = assetToLoad.name;

    OnLoadNewScene?.Invoke(activeTheme.Theme);
    OnLoadNewSceneStatic?.Invoke(activeTheme.Theme, CurrentLevel);

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("<color=red>***LoadLevelWithTextAsset***</color>"); }

    // Example with roundsPerTheme 4: 0 → 1 → 2 → 3 → 0. Back at 0, the next LoadLevelData may
    // switch theme.
    levelIndex = (levelIndex + 1) % roundsPerTheme;
  }

  /// <summary>
  /// Loads one level at once, bypassing the LOADING guard and the repeat flags. Only a running Bolt
  /// server rolls a new entity seed.
  /// </summary>
  public void DebugLoadLevel(Theme theme, string levelPath, bool chooseNextTheme = true)
  {
    if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
    {
      entitySeed.Variable = UnityEngine.Random.Range(0, 999999);
    }

    OnDebugForceLoadLevelBegin?.Invoke();

    // Order matters: the synchronous preload must fill nextLoadedEntities before ForceloadTheme
    // copies it.
    PreloadLoadThemeFolderInstant(theme);
    ForceloadTheme(theme);

    TextAsset level = Resources.Load<TextAsset>(levelPath);
    ChangeLevel(level);

    if (chooseNextTheme) { ChooseNextTheme(); }

    // If chooseNextTheme is set, NewTheme is the theme queued next; otherwise ForceloadTheme left
    // it equal to the forced theme.
    OnDebugForceLoadLevelEnd?.Invoke(theme, levelPath, NewTheme.Theme);
    StartCoroutine(LevelTransition(true));

  }

  /// <summary>
  /// Activates a theme immediately and restarts its cycle at levelIndex 0 with a full level loop,
  /// no matter which theme was active.
  /// </summary>
  private void ForceloadTheme(Theme theme)
  {
    loadedEntities.Clear();

    loadedEntities = new List<LevelEntity>(nextLoadedEntities);

    previousTheme = activeTheme;

    foreach (ThemeData themeData in themes)
    {
      if (themeData.Theme == theme)
      {
        SetActiveTheme(themeData);
        NewTheme = activeTheme;
        break;
      }
    }
    OnThemeChanged?.Invoke(theme);

    levelIndex = 0;
    currentLevelLoop = new List<TextAsset>(activeTheme.Levels);
  }

  /// <summary>
  /// Decides whether the theme changes before picking the level. The theme is reconsidered only on
  /// leaving a lobby or at the start of a cycle.
  /// </summary>
  public void LoadLevelData()
  {

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("<color=red> LevelManager.LoadLevelData()</color>"); }

    if (levelIndex == 0 || activeTheme.Theme == Theme.WINLOBBY || activeTheme.Theme == Theme.MAINLOBBY)
    {
      if (activeTheme.Theme == Theme.WINLOBBY || activeTheme.Theme == Theme.MAINLOBBY)
      {
        // Leaving a lobby with a repeat flag set forces repeatedTheme with an instant load instead
        // of the preloaded theme.
        if (repeatTheme || repeatLevel)
        {
          if (!repeatLevel)
          {
            // With only repeatTheme set, clearing levelToLoad means no level is excluded, so any
            // level of the theme can start the new match.
            levelToLoad = null;
          }

          if (repeatTheme || repeatLevel)
          {
            PreloadLoadThemeFolderInstant(repeatedTheme);
            ForceloadTheme(repeatedTheme);
            ChooseNextTheme();
          }
          else
          {
            ChangeTheme();
            ChooseNextTheme();
          }
        }
        else
        {
          ChangeTheme();
          ChooseNextTheme();
        }
      }
      else
      {
        // Mid-match at a cycle boundary, a repeat flag keeps the current theme and its loop.
        if (!repeatTheme && !repeatLevel)
        {
          ChangeTheme();
          ChooseNextTheme();
        }
      }
    }


    // Only the Bolt server rolls new seeds, and it does so before the level is chosen.
    if (BoltNetwork.IsRunning && BoltNetwork.IsServer)
    {
      powerupSeed.Variable = UnityEngine.Random.Range(0, 999999);
      entitySeed.Variable = UnityEngine.Random.Range(0, 999999);
    }

    ChangeLevel();
  }

  /// <summary>
  /// Example: with index 0, parent 0 is cleared and the new level is built under parent 1, and
  /// index becomes 1.
  /// </summary>
  private void InstantiateLevel()
  {

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("LevelManager -> InstantiateLevel: " + levelToLoad.name); }


    int lastIndex = index;
    if (index == 0)
    {
      index = 1;
    }
    else
    {
      index = 0;
    }

    CleanLevelParent(lastIndex);

    currentLevelData.InitLevel(loadedEntities, loadedCommons, levelGeometry[index]);
  }

  /// <summary>
  /// Object.Destroy takes effect only at the end of the frame, so the children stay attached and
  /// indexing by i stays valid. Each call raises OnLevelUnloaded, so CleanAllLevelParents raises it
  /// twice.
  /// </summary>
  public void CleanLevelParent(int lastIndex)
  {
    levelGeometry[lastIndex].gameObject.SetActive(false);

    if (levelGeometry[lastIndex].childCount > 0)
    {
      for (int i = 0; i < levelGeometry[lastIndex].childCount; i++)
      {
        Destroy(levelGeometry[lastIndex].GetChild(i).gameObject);
      }
    }

    levelGeometry[lastIndex].gameObject.SetActive(true);
    OnLevelUnloaded?.Invoke();
  }

  private void CleanAllLevelParents()
  {
    CleanLevelParent(0);
    CleanLevelParent(1);
  }

  #region Load Theme Folders

  /// <summary>
  /// The path file and each prefab load asynchronously. OnThemePreloadDone fires only after every
  /// entity has been added.
  /// </summary>
  private IEnumerator PreloadLoadThemeFolderAsync(Theme theme)
  {
    ResourceRequest textAsset = Resources.LoadAsync<TextAsset>("StoredAssetPaths/" + theme.ToString() + "Assets");
    yield return textAsset;

    TextAsset assetPath = (TextAsset)textAsset.asset;

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Preloading " + assetPath.name + " folder async"); }

    loadedPaths = ConvertJson(assetPath);

    nextLoadedEntities.Clear();

    foreach (string entityPath in loadedPaths)
    {

      // One request at a time, each awaited, so the list keeps the order of the path file.
      ResourceRequest request = Resources.LoadAsync<LevelEntity>(SplitPath(entityPath));
      yield return request;
      nextLoadedEntities.Add((LevelEntity)request.asset);
    }

    OnThemePreloadDone?.Invoke();
    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
    {
      Debug.Log("<color=yellow>PreLoadTheme " + theme.ToString() + " DONE</color>");
    }

  }

  /// <summary>
  /// Synchronous version used when a theme is forced. An empty path is logged but still loaded, and
  /// whatever Resources.Load returns is added.
  /// </summary>
  private void PreloadLoadThemeFolderInstant(Theme theme)
  {
    TextAsset assetPath = Resources.Load<TextAsset>("StoredAssetPaths/" + theme.ToString() + "Assets");

    loadedPaths = ConvertJson(assetPath);

    nextLoadedEntities.Clear();

    foreach (string entityPath in loadedPaths)
    {
      if (entityPath == "")
      {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
        {
          Debug.LogError("Prefab has wrong ID. Try saving the level again.");
        }
      }
      LevelEntity entityFab = Resources.Load<LevelEntity>(SplitPath(entityPath));

      nextLoadedEntities.Add(entityFab);
    }

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
    {
      Debug.Log("<color=yellow>PreLoadTheme " + theme.ToString() + " DONE</color>");
    }

  }

  /// <summary>
  /// Expects the file to be a JSON array of strings.
  /// </summary>
  private List<string> ConvertJson(TextAsset assetPaths)
  {
    string json = assetPaths.text;

    JsonSerializerSettings settings = new JsonSerializerSettings
    {
      TypeNameHandling = TypeNameHandling.Auto,
      ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };

    return JsonConvert.DeserializeObject<List<string>>(json, settings);
  }

  /// <summary>
  /// Example: "Assets/Resources/Props/Crate.prefab" becomes "Props/Crate", a path Resources.Load
  /// can use. A dot in a folder name would cut the path there.
  /// </summary>
  private string SplitPath(string path)
  {
    string[] stringSplitComment = path.Split('/');
    string _comment = "";
    for (int i = 2; i < stringSplitComment.Length; i++)
    {
      if (i != 2)
      {
        _comment += "/";
      }
      _comment += stringSplitComment[i];

    }
    return _comment.Split('.')[0];
  }

  /// <summary>
  /// Appends to loadedCommons, so calling it again adds the same entities a second time.
  /// </summary>
  public void LoadThemeFolder(string theme)
  {
    TanknarokProfiler.BeginSample("LoadThemeFolder() - sample");

    var folder = Resources.LoadAll("StreamingAssets/" + theme, typeof(LevelEntity));

    for (int i = 0; i < folder.Length; i++)
    {
      LevelEntity itemParsed = (LevelEntity)folder[i];
      loadedCommons.Add(itemParsed);
    }

    TanknarokProfiler.EndSample();

  }
  #endregion

  private void SetTransitionState(TransitionState newTransitionState)
  {
    transitionState = newTransitionState;
  }

  #region Transitions

  #region Level Transition

  [Header("Transition")]
  private CameraScreenFXBehaviour cameraFX;

  /// <summary>
  /// Raises the round or match event, optionally plays the glitch effect, swaps the level geometry,
  /// then announces the new scene.
  /// </summary>
  public IEnumerator LevelTransition(bool showVisuals = true)
  {
    SetTransitionState(TransitionState.PREPARING_FOR_TRANSITION);

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Previous level Theme == " + previousLevelTheme); }

    // Coming from a level raises OnRoundOver; coming from either lobby raises OnMatchStarted.
    if (previousLevelTheme != Theme.MAINLOBBY && previousLevelTheme != Theme.WINLOBBY)
    {
      OnRoundOver?.Invoke();
    }
    else
    {
      OnMatchStarted?.Invoke();

      if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("OnMatchStarted"); }

    }

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Starting transition to " + levelToLoad.name); }

    // With showVisuals false, nothing yields before the wait further down.
    if (showVisuals)
    {
      cameraFX.ToggleGlitch(true);
      yield return new WaitForSeconds(cameraFX.Duration);
    }

    SetTransitionState(TransitionState.CLEANING_AND_INSTANTIATING);

    OnInstantiateLevel?.Invoke();
    InstantiateLevel();

    lobbyBehaviour.SetLobbyType(activeTheme.Theme);

    // The first level after a lobby has previousTheme set to the lobby and levelIndex 1, so
    // OnSceneLoaded fires without the 0.1 s wait.
    if ((previousTheme.Theme == Theme.MAINLOBBY || previousTheme.Theme == Theme.WINLOBBY) && levelIndex == 1)
    {
      if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Transition from lobby"); }
      OnSceneLoaded?.Invoke(activeTheme.Theme);
    }
    else
    {
      yield return new WaitForSeconds(0.1f);
      OnSceneLoaded?.Invoke(activeTheme.Theme);
    }

    OnLevelFinishLoading?.Invoke(CurrentTheme, CurrentLevel);

    GameManager.Playing = false;

    if (showVisuals)
    {
      cameraFX.ToggleGlitch(false);
    }

    SetTransitionState(TransitionState.DONE);

    // && binds tighter than ||. Single-player, or a server with no connections, finishes at once;
    // otherwise state stays LOADING until FinishLevelLoadSequence is called.
    if (BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer || BoltNetwork.IsRunning && BoltNetwork.IsServer && Network_ConnectionManager.Connections.Count == 0)
    {
      FinishLevelLoadSequence();
    }
  }

  private void SetActiveTheme(ThemeData themeData)
  {
    activeTheme = themeData;
  }

  #endregion

  #region Lobby Transition

  /// <summary>
  /// Ends the match: the lobby's theme becomes active and levelIndex resets, so the next
  /// LoadLevelData treats its call as a lobby exit and chooses a theme.
  /// </summary>
  public IEnumerator LobbyTransition(Theme lobbyTransitionTheme, bool showVisuals = true)
  {
    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Starting Lobby Transition"); }

    SetTransitionState(TransitionState.CLEANING_AND_INSTANTIATING);

    OnMatchOver?.Invoke();
    levelIndex = 0;
    // Any value other than MAINLOBBY selects the WINLOBBY theme.
    SetActiveTheme(lobbyTransitionTheme == Theme.MAINLOBBY ? introTheme : lobbyTheme);
    // Makes the next LevelTransition raise OnMatchStarted.
    previousLevelTheme = activeTheme.Theme;
    OnThemeChanged?.Invoke(activeTheme.Theme);

    OnSceneLoaded?.Invoke(activeTheme.Theme);

    FindSpawnPoints();

    // When showVisuals is false, both yields are skipped and the whole coroutine completes inside
    // StartCoroutine.
    if (showVisuals)
    {
      cameraFX.ToggleGlitch(true);
      yield return new WaitForSeconds(cameraFX.Duration);

    }
    CleanLevelParent(index);
    SetTransitionState(TransitionState.CLEANING_AND_INSTANTIATING);
    CleanAllLevelParents();

    OnInstantiateLevel?.Invoke();

    // Restores the ambient and fog captured in Initialize.
    lobbyLightSettings.SetLightSettingsInCurrentScene();

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
    {
      Debug.Log("<color=yellow>ResetLobbyType - " + InLobby() + "</color>");
    }

    if (InLobby())
    {
      lobbyBehaviour.ResetLobbyType();
    }

    lobbyBehaviour.SetLobbyType(lobbyTransitionTheme);

    if (showVisuals)
    {
      yield return new WaitForSeconds(0.1f);
    }

    OnSceneLoaded?.Invoke(activeTheme.Theme);

    // The glitch is turned off only when OnLevelFinishLoading has subscribers.
    if (OnLevelFinishLoading != null)
    {
      OnLevelFinishLoading?.Invoke(CurrentTheme, CurrentLevel);

      if (showVisuals)
      {
        cameraFX.ToggleGlitch(false);
      }
    }

    SetTransitionState(TransitionState.DONE);

    state = State.IDLE;
  }

  /// <summary>
  /// Copies the lobby spawn transforms onto SpawnLocations' children by child index.
  /// lobbySpawnpoints needs at least as many children.
  /// </summary>
  private void FindSpawnPoints()
  {
    SpawnLocations spawnLocations = GameObject.FindObjectOfType<SpawnLocations>();

    for (int i = 0; i < spawnLocations.transform.childCount; i++)
    {
      Transform temp = spawnLocations.transform.GetChild(i);
      Transform tempTransform = lobbySpawnpoints.GetChild(i);

      temp.position = tempTransform.position;
      temp.rotation = tempTransform.rotation;
    }
  }

  #endregion

  #endregion

  #region DebugRestartTheGame
  /// <summary>
  /// Reloads the active scene from scratch.
  /// </summary>
  public void DebugRestartGame()
  {
    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
  }
  #endregion

  /// <summary>
  /// Raises OnLevelLoadSequenceDone and unlocks LoadNextLevel.
  /// </summary>
  public void FinishLevelLoadSequence()
  {
    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("<color=red> FinishLevelLoadSequence</color>"); }
    OnLevelLoadSequenceDone?.Invoke();
    state = State.IDLE;
  }

  #region UtilityFunctions
  public static bool InLobby()
  {
    return activeTheme.Theme == Theme.MAINLOBBY || activeTheme.Theme == Theme.WINLOBBY;
  }

  /// <summary>
  /// Stops every running transition and clears both level parents, then queues a new theme and
  /// returns to the main lobby unless already in a lobby during play.
  /// </summary>
  public void ResetLevelManager()
  {
    StopAllCoroutines();

    CleanAllLevelParents();

    if (transitionState != TransitionState.DONE)
    {
      cameraFX.InstantToggleGlitch(false);
    }

    // Read before OnResetLevelManager, so the check below uses the game loop state from before the
    // event's handlers run.
    GameLoopState gameLoopState = GameManager.gameLoopState;
    OnResetLevelManager?.Invoke();

    ChooseNextTheme();

    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("Reset Level Manager"); }
    // This reduces to !InLobby() || gameLoopState != PLAYING. Without visuals, the lobby
    // transition finishes during this call.
    if (!InLobby() || (InLobby() && gameLoopState != GameLoopState.PLAYING))
    {
      StartCoroutine(LobbyTransition(Theme.MAINLOBBY, false));
      if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER)) { Debug.Log("<color=blue>Lobby transition done</color>"); }
    }
  }

  /// <summary>
  /// Has an effect only outside a lobby. Turning it on captures the current level and theme; the
  /// new value is returned either way.
  /// </summary>
  public static bool ToggleRepeatLevel()
  {
    if (!InLobby())
    {
      repeatLevel = !repeatLevel;
      if (repeatLevel)
      {
        repeatedLevel = levelToLoad;
        repeatedTheme = activeTheme.Theme;
      }

    }
    return repeatLevel;
  }

  /// <summary>
  /// Has an effect only outside a lobby. Turning it on captures the current theme; the new value is
  /// returned either way.
  /// </summary>
  public static bool ToggleRepeatTheme()
  {
    if (!InLobby())
    {
      repeatTheme = !repeatTheme;
      if (repeatTheme)
      {
        repeatedTheme = activeTheme.Theme;
      }

    }

    return repeatTheme;
  }

  /// <summary>
  /// Snapshot of the RenderSettings ambient light and fog values, read from and written to the
  /// current scene.
  /// </summary>
  struct LightSettings
  {
    public Color ambientLight;

    public Color fogColor;
    public bool useFog;
    public float fogStart;
    public float fogEnd;

    public void GetLightSettingsFromCurrentScene()
    {
      ambientLight = RenderSettings.ambientLight;

      fogColor = RenderSettings.fogColor;
      useFog = RenderSettings.fog;
      fogStart = RenderSettings.fogStartDistance;
      fogEnd = RenderSettings.fogEndDistance;

    }

    public void SetLightSettingsInCurrentScene()
    {
      RenderSettings.ambientLight = ambientLight;

      RenderSettings.fogColor = fogColor;
      RenderSettings.fog = useFog;
      RenderSettings.fogStartDistance = fogStart;
      RenderSettings.fogEndDistance = fogEnd;

    }
  }

  #endregion
  private enum State
  {
    LOADING,
    IDLE
  }

  private enum TransitionState
  {
    PREPARING_FOR_TRANSITION,
    CLEANING_AND_INSTANTIATING,
    DONE
  }

}
