/*
 * Debug level picker: Start scans Resources under EditorLevels/<theme> for TextAssets and builds
 * one grid panel per theme, with a colored button per level. Each button's transform is mapped to
 * its LevelInfo, so a click looks up that entry and asks LevelManager to load the level's path.
 * The whole panel is built once, hidden, and then shown only while LeftShift is held on a server
 * or in single player with the LEVEL_SELECTION feature on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using Bolt;

public class Debug_LevelLoader : MonoBehaviour
{

    #region structs

    /// <summary>
    /// Pairs a level's theme with its Resources path, which is used to load it, and its asset name,
    /// which is shown on the button.
    /// </summary>
    public struct LevelInfo
    {
        public Theme theme;
        public string levelName;
        public string levelPath;

        public LevelInfo(Theme theme, string levelPath, string levelName)
        {
            this.theme = theme;
            this.levelPath = levelPath;
            this.levelName = levelName;
        }
    }
    #endregion

    #region fields

    [Header("Parents")]
    [SerializeField]
    private Transform levelPanel;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject themeUIPrefab;
    [SerializeField]
    private Button levelUIPrefab;

    private List<LevelInfo> levelUIs = new List<LevelInfo>();
    /// <summary>
    /// Maps each theme to its panel so that levels of one theme share one grid.
    /// </summary>
    private Dictionary<Theme, Transform> themeParents = new Dictionary<Theme, Transform>();
    /// <summary>
    /// Maps each button's transform back to its LevelInfo for the click handler.
    /// </summary>
    private Dictionary<Transform, LevelInfo> levels = new Dictionary<Transform, LevelInfo>();
    private LevelManager levelManager;

    [SerializeField]
    private Color naturalColor;
    [SerializeField]
    private Color laserColor;
    [SerializeField]
    private Color electricColor;
    [SerializeField]
    private Color factoryColor;
    [SerializeField]
    private Color iceColor;
    [SerializeField]
    private Color trafficColor;
    [SerializeField]
    private Color dungeonColor;
    #endregion

    #region methods

    void Start()
    {
        // Requires a GameObject named exactly LevelManager that carries this component.
        levelManager = GameObject.Find("LevelManager").GetComponent<LevelManager>();
        FindAllLevels();
        // The panel is filled while active and hidden only afterwards. The Shift handler in Update
        // reveals it.
        levelPanel.gameObject.SetActive(false);
    }

    private void FindAllLevels()
    {
        // Casting each index to Theme assumes the enum values run 0, 1, 2… without gaps. Both
        // lobby themes are skipped, and every TextAsset in the theme's folder becomes one button.
        for (int themeIndex = 0; themeIndex < Enum.GetValues(typeof(Theme)).Length; themeIndex++)
        {
            Theme theme = (Theme)themeIndex;

            if (theme != Theme.MAINLOBBY && theme != Theme.WINLOBBY)
            {
                string path = "EditorLevels/" + theme.ToString();
                var levelAssets = Resources.LoadAll(path, typeof(TextAsset));

                foreach (TextAsset asset in levelAssets)
                {
                    LevelInfo info = new LevelInfo(theme, path + "/" + asset.name, asset.name);
                    CreateUIElement(info);
                }
            }
        }
    }

    private void CreateUIElement(LevelInfo levelInfo)
    {
        // This local levelPanel shadows the field. It is the per-theme grid, created under the
        // root panel (this.levelPanel) the first time a theme is seen.
        if (!themeParents.TryGetValue(levelInfo.theme, out Transform levelPanel))
        {
            GameObject newThemePanel = Instantiate(themeUIPrefab, this.levelPanel);
            levelPanel = newThemePanel.transform;
            themeParents.Add(levelInfo.theme, levelPanel);
        }

        Button levelUIBtn = Instantiate(levelUIPrefab, levelPanel);
        // The delegate captures this button, so each click passes its own transform.
        levelUIBtn.onClick.AddListener(delegate () { OnButtonClicked(levelUIBtn.transform); });
        levels.Add(levelUIBtn.transform, levelInfo);

        var colorBlock = levelUIBtn.colors;
        colorBlock.normalColor = GetThemeColor(levelInfo.theme);
        levelUIBtn.colors = colorBlock;

        GridLayoutGroup layoutGroup = levelPanel.GetComponent<GridLayoutGroup>();
        // Grows the theme panel to fit its grid. With 5 buttons, constraintCount 3, cellSize.y 40
        // and spacing.y 10, rows = ceil(5/3) = 2 and height = 40*2 + 10*2 = 100. This needs a
        // GridLayoutGroup on the theme prefab.
        float neededRows = Mathf.Ceil((float)levelPanel.childCount / (float)layoutGroup.constraintCount);
        RectTransform panelTransform = levelPanel.GetComponent<RectTransform>();
        Vector2 sizeDelta = panelTransform.sizeDelta;
        sizeDelta.y = (layoutGroup.cellSize.y * neededRows) + ((layoutGroup.spacing.y * neededRows));
        panelTransform.sizeDelta = sizeDelta;

        levelUIBtn.GetComponentInChildren<TextMeshProUGUI>().text = levelInfo.levelName;
    }

    private void OnButtonClicked(Transform buttonTransform = null)
    {
        if (levels.TryGetValue(buttonTransform, out LevelInfo info))
        {
            // Logs only when the LEVELMANAGER category is active.
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVELMANAGER))
            {
                Debug.Log("Theme to load: " + info.theme + " - Level to load: " + info.levelPath);
            }
            levelManager.DebugLoadLevel(info.theme, info.levelPath, true);
        }
    }

    void Update()
    {
        if (!Debug_FeatureSelect.FeatureEnabled(Debug_FeatureSelect.Feature.LEVEL_SELECTION))
        {
            return;
        }

        if (InitBolt.Running && BoltNetwork.IsRunning)
        {
            // Clients never get the picker. Shift opens it only while Bolt runs as server or
            // single player.
            if (BoltNetwork.IsServer || BoltNetwork.IsSinglePlayer)
            {
                KeyCode key = KeyCode.LeftShift;

                if (Input.GetKeyDown(key))
                {
                    levelPanel.gameObject.SetActive(true);
                }
                else if (Input.GetKeyUp(key))
                {
                    levelPanel.gameObject.SetActive(false);
                }
            }
        }
    }

    private Color GetThemeColor(Theme theme)
    {
        // Themes without a case keep white.
        Color result = Color.white;

        switch (theme)
        {
            case Theme.Dungeon:
                result = dungeonColor;
                break;
            case Theme.Electric:
                result = electricColor;
                break;
            case Theme.Factory:
                result = factoryColor;
                break;
            case Theme.Ice:
                result = iceColor;
                break;
            case Theme.Laser:
                result = laserColor;
                break;
            case Theme.Natural:
                result = naturalColor;
                break;
            case Theme.Traffic:
                result = trafficColor;
                break;
        }
        return result;
    }
}
#endregion
