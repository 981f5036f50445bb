/*
 * Runs an in-game level editor: a state machine (welcome, theme select, editing, testing) decides
 * which child panels of this object are shown, and Update passes mouse and key input to the
 * editing tools each frame. Choosing a theme loads prefab descriptions from Resources into a
 * clickable palette. Picking a palette entry or a placed entity makes it the held selectedObj,
 * which follows the ground under the cursor until it is released inside the elliptical arena. A
 * right click opens settings panels for an entity, and C writes those panels back to it through
 * OnSettingsClose. Saving serializes every LevelEntity in the scene to JSON; loading parses such a
 * file, rebuilds the editing state for its theme and spawns its entities under spawnedLevelParent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using System;
using System.IO;
using System.Reflection;
using Tanknarok;
using Newtonsoft.Json;

public class LevelEditorUI : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares them; moveCamera is turned off while the save, load or test
    /// windows are open, and cameraScroll is recomputed every frame by CheckCameraState.
    /// </summary>
    public static bool moveCamera = true;
    public static bool cameraScroll = true;
    /// <summary>
    /// variable is true while an object follows the cursor, which HandleInputs turns into
    /// CursorState.HOLDINGOBJECT; removable decides whether Escape may destroy the held object.
    /// </summary>
    public HoldingObject holdingObject = new HoldingObject();
    /// <summary>
    /// Updated in Update only while selectedObj is set, so otherwise it keeps its last value; a
    /// held object can be released only while it is true.
    /// </summary>
    bool objectInsideArena = true;

    /// <summary>
    /// Objects the editor created: palette copies, the level bounds and the spawn locations.
    /// Entries destroyed elsewhere turn null and are pruned by UpdateSpawnedObjectList.
    /// </summary>
    public List<GameObject> spawnedObjects = new List<GameObject>();
    [SerializeField]
    private UIState uiState;
    [SerializeField]
    private CursorState cursorState;
    /// <summary>
    /// Rebuilt by ConfigureSettings from the children of objectSettingsUI, in child order.
    /// </summary>
    private List<GameObject> objectSettings = new List<GameObject>();
    /// <summary>
    /// The save path is relative to the project folder and lies inside Assets/Resources, while
    /// loadLevelPath names the same folder relative to Resources, as Resources.LoadAll expects.
    /// </summary>
    [SerializeField]
    private string saveLevelPath = "Assets/Resources/EditorLevels/Custom/";
    private string loadLevelPath = "EditorLevels/Custom/";

    /// <summary>
    /// Settings given to any object picked up from a parent whose name contains "Locations"; if it
    /// holds Spawnpoint, such objects cannot be removed with Escape.
    /// </summary>
    public List<HeldObjectSettings> spawnLocationSettings;
    public GameObject selectedObj;
    /// <summary>
    /// Layers the held object is dragged along; only ray hits on these layers move it.
    /// </summary>
    public LayerMask groundMask;

    [Header("UI Elements")]
    [SerializeField]
    private GameObject welcomeMessageUI;
    [SerializeField]
    private GameObject themeSelectUI;
    [SerializeField]
    private Transform prefabParent;
    [SerializeField]
    private GameObject objectListUI;
    [SerializeField]
    private GameObject toolTipUI;
    [SerializeField]
    private GameObject holdingRemovableObjectUI;
    [SerializeField]
    private GameObject holdingNonRemovableObjectUI;
    [SerializeField]
    private GameObject newLevelUI;
    [SerializeField]
    private GameObject saveLevelUI;
    [SerializeField]
    private GameObject loadLevelUI;
    [SerializeField]
    private GameObject testLevelUI;
    [SerializeField]
    private GameObject objectSettingsUI;
    [SerializeField]
    private Transform levelParent;
    [SerializeField]
    private Transform spawnedLevelParent;

    [Header("UI Templates")]
    [SerializeField]
    private GameObject categoryTemplate;
    [SerializeField]
    private GameObject prefabTemplate;
    [SerializeField]
    private GameObject levelTemplate;

   

    [Header("Icons")]
    [SerializeField]
    private Sprite defaultImage;

    [SerializeField]
    private List<LevelEditorObject> levelEditorObjects;

    [Header("Categorized Prefab Lists")]
    [SerializeField]
    private List<LevelEditorObject> common;
    [SerializeField]
    private List<LevelEditorObject> blockers;
    [SerializeField]
    private List<LevelEditorObject> destructables;
    [SerializeField]
    private List<LevelEditorObject> props;
    [SerializeField]
    private List<LevelEditorObject> hazards;
    [SerializeField]
    private List<LevelEditorObject> misc;

    [Header("Spawn Locations")]
    [SerializeField]
    private GameObject spawnLocations;

    private string currentTheme;
    private GameObject editorCamera;
    private GameObject gameCamera;
    private Camera mainCamera;
    private GraphicRaycaster raycaster;
    /// <summary>
    /// Recreated every frame by CheckCameraState.
    /// </summary>
    private PointerEventData pointerEventData;
    private EventSystem eventSystem;

    public class HoldingObject
    {
        public bool variable;
        public bool removable;
        private List<HeldObjectSettings> settings;
    }

    // ENUMS
    public enum UIState
    {
        WELCOME,
        THEMESELECT,
        EDITING,
        TESTING
    }

    /// <summary>
    /// Not set by input directly: HandleInputs derives it each frame from holdingObject.variable.
    /// </summary>
    public enum CursorState
    {
        IDLE,
        HOLDINGOBJECT
    }

    /// <summary>
    /// Each name except Common is used through ToString both as a folder name under the theme's
    /// Resources folder and as the palette heading.
    /// </summary>
    public enum PrefabCategory
    {
        Common,
        Blockers,
        Destructables,
        Props,
        Hazards,
        Misc
    }

    //ACTIVATE/OPEN SETTINGS
    private Action<GameObject> OnSettingsClose;

    [SerializeField]
    private Material redOutline;
    private Material[] selectedObjectMaterials;

    // SETTINGS
    public LevelEditor_TransformSettings transformSettings;
    public LevelEditor_PowerupSettings powerupSettings;
    public LevelEditor_HazardSettings hazardSettings;

    void Awake()
    {
        mainCamera = Camera.main;
        raycaster = GetComponent<GraphicRaycaster>();
        eventSystem = GetComponent<EventSystem>();
        // Replaces any serialized value with a fresh root object, so everything the editor spawns
        // sits under one parent that ClearParent can empty.
        spawnedLevelParent = new GameObject("Spawned Level").transform;
        // Both cameras are found by object name, so objects with these names must exist when Awake
        // runs; SwitchCamera toggles them.
        editorCamera = GameObject.Find("LevelEditorCamera");
        gameCamera = GameObject.Find("cameraholder");

        // The C key in HandleInputs invokes this, so closing the settings saves the panels' values
        // into the selected entity.
        OnSettingsClose += SaveObjectSettings;

        uiState = UIState.WELCOME;
        cursorState = CursorState.IDLE;

        // Shows only the welcome panel until SelectTheme is called.
        CheckUiState();
    }

    // Update is called once per frame
    void Update()
    {
        // Runs first so cameraScroll reflects whether the pointer is over UI before input is
        // handled.
        CheckCameraState();

        // The arena test uses the position from the previous frame, because HandleInputs moves the
        // held object afterwards; a release is judged on where the object already was.
        if (selectedObj != null)
        {
            if (IsObjectInsideArena())
            {
                objectInsideArena = true;
            }
            else
            {
                objectInsideArena = false;
            }
        }

        HandleInputs();
    }

    // Checks if placed object is inside the playing area.
    private bool IsObjectInsideArena()
    {
        // Without a selected object the sum stays 0, so the method returns true.
        float isInside = 0;

        // Default semi axle - if parametric values change in LevelBounds, these need to be updated.
        float axle1 = 21;
        float axle2 = 14;

        if (selectedObj != null)
        {
            // Tests x²/21² + z²/14² < 1, ignoring height. For x = 10.5, z = 7 the sum is 0.25 +
            // 0.25 = 0.5, inside; at x = 21, z = 0 it is exactly 1, which counts as outside.
            Vector3 pos = selectedObj.transform.position;

            // Elliptic equation - 2D (x,z)
            isInside =
                ((Mathf.Abs(Mathf.Pow(pos.x, 2) / Mathf.Pow(axle1, 2))) +
                (Mathf.Abs(Mathf.Pow(pos.z, 2)) / Mathf.Pow(axle2, 2)));
        }
        if (isInside < 1)
        {
            return true;
        }
        return false;
    }

    private void CheckCameraState()
    {
        // Raycasts this object's GraphicRaycaster at the mouse position; cameraScroll is false
        // exactly when at least one UI element is under the pointer.
        pointerEventData = new PointerEventData(eventSystem);
        pointerEventData.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();

        raycaster.Raycast(pointerEventData, results);

        if (results.Count > 0)
        {
            cameraScroll = false;
        }
        else
        {
            cameraScroll = true;
        }
    }

    private void CheckUiState()
    {
        // Applies the panel layout for uiState. It has to be called after each assignment meant to
        // change what is shown; TestButton and ExitTestMode set uiState without calling it.
        switch (uiState)
        {
            case UIState.WELCOME:
                WelcomeState();
                break;
            case UIState.THEMESELECT:
                ThemeSelectState();
                break;
            case UIState.EDITING:
                EditingState();
                break;
            case UIState.TESTING:
                TestingState();
                break;
            default:
                break;
        }
    }

    private void HandleInputs()
    {
        // Input is handled only in EDITING, so in TESTING and the menu states clicks and keys do
        // nothing here.
        if (uiState == UIState.EDITING)
        {
            if (holdingObject.variable)
            {
                cursorState = CursorState.HOLDINGOBJECT;
            }
            else
            {
                cursorState = CursorState.IDLE;
            }

            // One ray from the mouse serves both picking in IDLE and dragging in HOLDINGOBJECT;
            // every cast reaches 10000 units.
            Ray cameraRay = mainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            switch (cursorState)
            {
                    
                case CursorState.IDLE:
                    // Select and move object
                    if (Input.GetKeyDown(KeyCode.Mouse0)) 
                    {
                        // There are three ways to pick something up. A collider under a parent
                        // named with "Locations" is a spawn point using spawnLocationSettings. A
                        // collider carrying LevelEntity is taken itself. Otherwise its parent is
                        // taken when it has LevelEntity and is not the level bounds. Anything else
                        // is ignored.
                        if (Physics.Raycast(cameraRay, out hit, 10000)) 
                        {
                            if(hit.collider.transform.parent.name.Contains("Locations"))
                            {
                                selectedObj = hit.collider.gameObject;
                                ToggleHoldingObject(true, spawnLocationSettings);
                            }
                            // Only pick up entity objects (excludes spawn locations, level bounds)
                            else 
                            {
                                if (hit.collider.GetComponent<LevelEntity>() != null)
                                {
                                    selectedObj = hit.collider.gameObject;
                                    ToggleHoldingObject(true, selectedObj.GetComponent<LevelEntity>().LevelEditorSettings);
                                }
                                else if (!hit.collider.transform.parent.name.Contains("LevelBounds") // prevent level bounds from being moved
                                    && hit.collider.transform.parent.GetComponent<LevelEntity>() != null)
                                {
                                    selectedObj = hit.collider.transform.parent.gameObject;
                                    ToggleHoldingObject(true, selectedObj.GetComponent<LevelEntity>().LevelEditorSettings);
                                }
                            }
                        }
                    }
                    else if (Input.GetKeyDown(KeyCode.C))
                    {
                        // In IDLE selectedObj is set only by a right click, because a release
                        // clears it and a destroyed object compares equal to null; invoking
                        // OnSettingsClose saves the open panels into it before they are hidden.
                        if(selectedObj != null) OnSettingsClose(selectedObj);
                        objectSettingsUI.SetActive(false); 
                    }
                    else if (Input.GetKeyDown(KeyCode.Mouse1))
                    {
                        // Passes when the collider or an ancestor has LevelEntity
                        // (GetComponentInParent also checks the collider's own object) and, unless
                        // the collider itself is an entity, its parent is not the level bounds.
                        if (Physics.Raycast(cameraRay, out hit,  10000))
                        {
                            if ((hit.collider.GetComponent<LevelEntity>() != null 
                                || (!hit.collider.transform.parent.name.Contains("LevelBounds")))
                                && hit.collider.GetComponentInParent<LevelEntity>() != null)
                            {
                                // The collider's own object is selected even when the entity sits
                                // on a parent; ConfigureSettings looks upward again to find it.
                                selectedObj = hit.collider.gameObject;

                                LevelEntity entity = hit.collider.GetComponent<LevelEntity>();

                                if (entity == null)
                                {
                                    entity = hit.collider.GetComponentInParent<LevelEntity>();
                                }

                                // PowerupSpawn is checked before the entity type, so an object
                                // with a PowerupSpawn gets the powerup panel whatever its type.
                                if (hit.collider.GetComponent<PowerupSpawn>() != null
                                    || hit.collider.transform.GetComponentInParent<PowerupSpawn>() != null)
                                {
                                    ConfigureSettings("Powerup");
                                }
                                else if(entity.Type == ObjectType.HAZARD)
                                {
                                    ConfigureSettings("Hazard");
                                }
                                else
                                {
                                    ConfigureSettings("");
                                }
                            }
                        }
                    }
                    break;
                // Holding an object hides the settings panel on every frame, so settings cannot be
                // edited while dragging.
                case CursorState.HOLDINGOBJECT:
                    // Settings
                    objectSettingsUI.SetActive(false);
                    
                    // Move object. Cast to planes belonging to the ground mask
                    if (Physics.Raycast(cameraRay, out hit, 10000, groundMask)) 
                    {
                        // The object's pivot snaps to the hit point; if the ray misses the ground
                        // mask, it stays where it was.
                        selectedObj.transform.position = hit.point;
                    }

                    // Only one of these keys acts per frame. R turns 45° about the Y axis, so
                    // eight presses make a full turn; Z and X change every axis of the scale by
                    // 0.5, so from 1 one Z gives 0.5 and one X gives 1.5.
                    if (Input.GetKeyDown(KeyCode.R))
                    {
                        selectedObj.transform.Rotate(0, 45, 0);
                    }
                    else if (Input.GetKeyDown(KeyCode.Z))
                    {
                        selectedObj.transform.localScale -= (Vector3.one / 2);
                    }
                    else if (Input.GetKeyDown(KeyCode.X))
                    {
                        selectedObj.transform.localScale += (Vector3.one / 2);
                    }

                    // Release object
                    if (Input.GetKeyDown(KeyCode.Mouse0))
                    {
                        // Outside the ellipse a click is ignored and the object stays held.
                        if (objectInsideArena)
                        {
                            selectedObj = null;
                            ToggleHoldingObject(false, null);
                        }
                    }

                    // Destroy object when removable
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        // Non-removable objects, those whose settings include Spawnpoint, ignore
                        // Escape and stay held.
                        if (holdingObject.removable)
                        {
                            if (selectedObj != null){
                                // Destroy takes effect at the end of the frame, so this call does
                                // not yet see the entry as null; a later UpdateSpawnedObjectList
                                // call removes it.
                                Destroy(selectedObj);
                                UpdateSpawnedObjectList();
                            }
                            ToggleHoldingObject(false, null);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }

    private void ConfigureSettings(string setting)
    {
        // Expects at least four child panels under objectSettingsUI: 0 and 1 are always shown, 2
        // only for "Powerup" and 3 only for "Hazard". Any other string, including "", leaves just
        // the first two.
        objectSettings.Clear();
        for (int i = 0; i < objectSettingsUI.transform.childCount; i++)
        {
            objectSettings.Add(objectSettingsUI.transform.GetChild(i).gameObject);
        }

        objectSettings[0].SetActive(true);
        objectSettings[1].SetActive(true);
        objectSettings[2].SetActive(false);
        objectSettings[3].SetActive(false);
        
        // Open and fill in settings
        objectSettingsUI.SetActive(true);

        if (setting == "Powerup")
        {
            objectSettings[2].SetActive(true);
        }
        else if(setting == "Hazard")
        {
            objectSettings[3].SetActive(true);
        }

        LevelEntity entity;

        // The entity may sit on the selected collider or on an ancestor, as in the right-click
        // branch.
        if(selectedObj.GetComponent<LevelEntity>() != null)
        {
            entity = selectedObj.GetComponent<LevelEntity>();
        }
        else
        {
            entity = selectedObj.GetComponentInParent<LevelEntity>();
        }

        LoadObjectSettings(entity);
    }

    private List<int> CheckObjectSettings(List<HeldObjectSettings> heldSettings)
    {
        // Converts each enum value to its underlying int, keeping order; an empty list gives an
        // empty list.
        List<int> setting = new List<int>();
        
        for (int i = 0; i < heldSettings.Count; i++)
        {
            setting.Add((int) heldSettings[i]);
        }

        return setting;
    }

    private void LoadObjectSettings(LevelEntity entity)
    {
        if (entity == null && TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Entity is NULL");

        // The transform panel is filled for every entity type; the powerup and hazard panels only
        // for their own type, after entity.Init prepares the entity's values.
        transformSettings.Init(selectedObj.transform, entity.LevelEditorSettings);

        if (entity.Type == ObjectType.POWERUP)
        {
            entity.Init();
            powerupSettings.Init(entity.Values);
        }
        else if(entity.Type == ObjectType.HAZARD)
        {
            entity.Init();
            // Hazard values are read by reflection: each field from GetFieldInfo is read from the
            // first Saveable_Entity found on the entity or its children and stored under
            // FieldInfo.ToString(), which combines the field's type and name.
            FieldInfo[] get = entity.GetFieldInfo();
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("INFO GET");

            Dictionary<string, object> dict = new Dictionary<string, object>();

            for (int i = 0; i < get.Length; i++)
            {
                dict.Add(get[i].ToString(), get[i].GetValue(entity.GetComponentInChildren<Saveable_Entity>()));
            }
            
            hazardSettings.Init(dict);
        }
    }

    private void SaveObjectSettings(GameObject obj)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Saving object settings");
        LevelEntity entity;

        if (obj.GetComponent<LevelEntity>() != null)
        {
            entity = obj.GetComponent<LevelEntity>();
        }
        else
        {
            entity = obj.GetComponentInParent<LevelEntity>();
        }

        // Only powerup and hazard entities get values written back; other types keep theirs, and
        // this method does not read the transform panel.
        if (entity.Type == ObjectType.POWERUP)
        {
            powerupSettings.Save(ref entity);
        }
        if (entity.Type == ObjectType.HAZARD)
        {
            hazardSettings.Save(ref entity);
        }
    }


    private void InitCommonPrefabs()
    {
        // Replaces the list on each call and loads every LevelEditorObject from the
        // theme-independent Common folder, so this group is the same for every theme.
        common = new List<LevelEditorObject>();
        UnityEngine.Object[] objs = Resources.LoadAll("ScriptableObjects/LevelEditor/Common", typeof(LevelEditorObject));

        foreach (LevelEditorObject item in objs)
        {
            common.Add(item);
        }

        SetupCommonPrefabs(common);
    }

    private void SetupCommonPrefabs(List<LevelEditorObject> objIn)
    {
        // Setup category name
        GameObject lTemplate = Instantiate(categoryTemplate, prefabParent);
        lTemplate.GetComponent<CategoryLabel>().Init("Common");

        foreach (LevelEditorObject item in objIn)
        {
            // Each palette label subscribes ObjectWasSelected to its selection event; labels are
            // appended to prefabParent, so the Common heading and entries come first.
            GameObject prefab = Instantiate(prefabTemplate, prefabParent);
            prefab.GetComponent<PrefabLabel>().Init(item);
            prefab.GetComponent<PrefabLabel>().OnObjectSelected += ObjectWasSelected;
        }
    }

    private void ObjectWasSelected(GameObject obj, List<HeldObjectSettings> settings)
    {   
        // A palette click while something is held is ignored, so only one object follows the
        // cursor.
        if (!holdingObject.variable)
        {
            selectedObj = obj;
            // The holding UI is set from the label's settings, which the spawned copy then gets.
            ToggleHoldingObject(true, settings);
            
            // obj is the palette's prefab; the held object becomes a new copy at the origin under
            // spawnedLevelParent, and the copy, not the prefab, gets the label's settings and is
            // tracked in spawnedObjects.
            selectedObj = Instantiate(selectedObj, Vector3.zero, Quaternion.identity, spawnedLevelParent);
            selectedObj.GetComponent<LevelEntity>().LevelEditorSettings = settings;

            spawnedObjects.Add(selectedObj);

            UpdateSpawnedObjectList();
        }
        else
        {
            return;
        }
    }
    
    private void ToggleHoldingObject(bool holding, List<HeldObjectSettings> settings)
    {
        // settings must not be null when holding is true.
        holdingObject.variable = holding;

        if (holding)
        {
            // A Spawnpoint entry anywhere wins: for [A, Spawnpoint], with A any other value, the
            // first pass marks the object removable and the second marks it non-removable and
            // stops. An empty list changes neither panel nor removable, which keeps its previous
            // value.
            foreach (HeldObjectSettings item in settings)
            {
                if (item == HeldObjectSettings.Spawnpoint)
                {
                    holdingNonRemovableObjectUI.SetActive(true);
                    holdingObject.removable = false;
                    holdingRemovableObjectUI.SetActive(false);
                    
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Setting -> SpawnLocations");
                    break;
                }
                else // other settings than spawn point
                {
                    holdingRemovableObjectUI.SetActive(true);
                    holdingObject.removable = true;
                    holdingNonRemovableObjectUI.SetActive(false);
                    
                    if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Setting -> Other");
                }
            }
        }
        else
        {
            // Releasing hides both held-object panels; removable is left as it was and matters
            // again only after the next pick-up.
            holdingRemovableObjectUI.SetActive(false);
            holdingNonRemovableObjectUI.SetActive(false);
        }
    }

    private void InitPrefabs(string str)
    {
        // Builds the palette top to bottom: Common, then Blockers, Destructables, Hazards, Props
        // and Misc, because each label is appended to prefabParent in call order. Every category
        // list is loaded before any of its labels are created.
        InitCommonPrefabs();

        CategorizePrefabs(str, PrefabCategory.Blockers);
        CategorizePrefabs(str, PrefabCategory.Destructables);
        CategorizePrefabs(str, PrefabCategory.Hazards);
        CategorizePrefabs(str, PrefabCategory.Props);
        CategorizePrefabs(str, PrefabCategory.Misc);

        SetupPrefabUI(PrefabCategory.Blockers, blockers);
        SetupPrefabUI(PrefabCategory.Destructables, destructables);
        SetupPrefabUI(PrefabCategory.Hazards, hazards);
        SetupPrefabUI(PrefabCategory.Props, props);
        SetupPrefabUI(PrefabCategory.Misc, misc);
    }

    private void CategorizePrefabs(string str, PrefabCategory cat)
    {
        List<LevelEditorObject> temp = new List<LevelEditorObject>();

        // For a theme named Forest and Blockers this loads from the Resources path
        // ScriptableObjects/LevelEditor/Forest/Blockers; an empty or missing folder yields an
        // empty list.
        UnityEngine.Object[] objs = Resources.LoadAll("ScriptableObjects/LevelEditor/" + str + "/" + cat.ToString(), typeof(LevelEditorObject));

        foreach (LevelEditorObject obj in objs)
        {
            temp.Add(obj);
        }
        
        // The loaded list replaces the matching field; Common falls through to default and is
        // discarded, since InitCommonPrefabs fills that list.
        switch (cat)
        {
            case PrefabCategory.Blockers:
                blockers = temp;
                break;
            case PrefabCategory.Destructables:
                destructables = temp;
                break;
            case PrefabCategory.Props:
                props = temp;
                break;
            case PrefabCategory.Hazards:
                hazards = temp;
                break;
            case PrefabCategory.Misc:
                misc = temp;
                break;
            default:
                break;
        }
    }

    private void SetupPrefabUI(PrefabCategory cat, List<LevelEditorObject> objIn)
    {
        // Setup Category name
        GameObject lTemplate = Instantiate(categoryTemplate, prefabParent);
        // The heading text is the enum name, e.g. "Destructables"; a category with no entries
        // still gets its heading.
        lTemplate.GetComponent<CategoryLabel>().Init(cat.ToString());

        foreach (LevelEditorObject item in objIn)
        {
            GameObject prefab = Instantiate(prefabTemplate, prefabParent);
            prefab.GetComponent<PrefabLabel>().Init(item);
            prefab.GetComponent<PrefabLabel>().OnObjectSelected += ObjectWasSelected;
        }
    }

    private void ClearParent(Transform parent)
    {
        if (parent.childCount > 0)
        {
            // Destroy is deferred to the end of the frame, so childCount and the indices stay
            // stable during the loop and every child is destroyed.
            for (int i = 0; i < parent.childCount; i++)
            {
                Destroy(parent.GetChild(i).gameObject);
            }
        }
    }

    private void ClearSpawnedObjects()
    {
        // Pruning first skips entries already destroyed; the list keeps the references destroyed
        // here, which become null after the frame and are pruned by a later call.
        UpdateSpawnedObjectList();

        foreach (GameObject item in spawnedObjects)
        {
            Destroy(item);
        }
    }

    private void UpdateSpawnedObjectList()
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited: [a, null, null]
        // loses index 2, then index 1, leaving [a].
        for (int i = spawnedObjects.Count - 1; i >= 0; i--)
        {
            if(spawnedObjects[i] == null)
            {
                spawnedObjects.RemoveAt(i);
            }
        }
    }

    public void SelectTheme()
    {
        // ThemeSelectState also clears the palette and every tracked spawned object.
        uiState = UIState.THEMESELECT;
        CheckUiState();
    }

    // Active camera gets disabled in favour of opposite one
    private void SwitchCamera(bool editCameraActive)
    {
        // true enables the editor camera and false the game camera; exactly one of the two is
        // active afterwards.
        if (editCameraActive)
        {
            editorCamera.SetActive(true);
            gameCamera.SetActive(false);
        }
        else
        {
            editorCamera.SetActive(false);
            gameCamera.SetActive(true);
        }
    }

    public void EnterEditState(string theme)
    {
        // Resets before building: tracked spawned objects, everything under spawnedLevelParent and
        // the old palette are destroyed, so calling this again replaces the previous level.
        ClearSpawnedObjects();
        ClearParent(spawnedLevelParent);
        ClearParent(prefabParent);

        InitPrefabs(theme);

        SwitchCamera(true);
        moveCamera = true;

        // Default level bounds object
        UnityEngine.Object[] objs = Resources.LoadAll("StreamingAssets/" + theme + "/LevelBounds/", typeof(GameObject));
        // The first GameObject found in the theme's LevelBounds folder becomes the arena boundary,
        // so the folder must hold at least one. Spawn locations are added after it and are
        // therefore the last entry of spawnedObjects, which LoadLevel relies on.
        spawnedObjects.Add(Instantiate(objs[0], Vector3.zero, Quaternion.identity, spawnedLevelParent) as GameObject);

        // Spawn locations
        spawnedObjects.Add(Instantiate(spawnLocations, Vector3.zero, Quaternion.identity, spawnedLevelParent));

        // currentTheme picks the subfolder SaveLevel writes into.
        currentTheme = theme;

        // Switching to EDITING shows the object list and tool tip and lets HandleInputs act.
        uiState = UIState.EDITING;
        CheckUiState();
    }

    public void NewButton()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Discard changes and create new level");

        // Only opens the confirmation panel; nothing is discarded here.
        newLevelUI.SetActive(true);
    }

    public void SaveButton()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Save level");

        saveLevelUI.SetActive(true);
        // Camera movement stays off until CloseWindow, which SaveLevel calls after writing.
        moveCamera = false;
    }

    public void LoadButton()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Load level");

        loadLevelUI.SetActive(true);
        // The list is rebuilt on each open from the assets under loadLevelPath.
        OpenLoadMenu();
        moveCamera = false;
    }

    public void TestButton()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log("Test level");

        toolTipUI.SetActive(false);
        testLevelUI.SetActive(true);

        // Test play switches to the game camera and stops the editing inputs. ExitTestMode switches
        // back.
        SwitchCamera(false);
        moveCamera = false;
        // uiState is set without CheckUiState, so the panels are switched here by hand and
        // TestingState does not run.
        uiState = UIState.TESTING;
    }

    public void ExitTestMode()
    {
        // Mirrors TestButton: panels, camera and state are restored directly, without
        // CheckUiState.
        toolTipUI.SetActive(true);
        testLevelUI.SetActive(false);

        UnityEngine.Object tank = FindObjectOfType<TankBehaviour>();
        SwitchCamera(true);
        moveCamera = true; 
        uiState = UIState.EDITING;
    }

    public void CloseWindow(GameObject obj)
    {
        // Any window closed this way re-enables camera movement, whatever disabled it.
        obj.SetActive(false);
        moveCamera = true;
    }

    public void SaveLevel(Text name)
    {
        // For the name arena1 and theme T the file is
        // Assets/Resources/EditorLevels/Custom/T/arena1.json; File.WriteAllText replaces an
        // existing file of that name and throws if the theme folder does not exist.
        string path = saveLevelPath + currentTheme + "/" + name.text + ".json";
        LevelData lData = new LevelData();
        lData.Theme = currentTheme;

        // FindObjectsOfType returns the active LevelEntity components in the whole scene, so every
        // such object is saved, not only those in spawnedObjects; the array index i becomes the
        // saved ID.
        LevelEntity[] entities = FindObjectsOfType<LevelEntity>();

        for (int i = 0; i < entities.Length; i++)
        {
            LevelEntity entity = entities[i];

            // Every entity is written as the game's levels hold it: ID, ObjectID, position,
            // rotation, scale and its settings.
            entity.Save(i, ref lData);
            
            // ObjectIDs are appended in the same order as the entities are saved.
            lData.objectsDataID.Add(entities[i].ObjectID);
            
            lData.GetLightingSettings();

        }

        if (path.Length != 0)
        {
            // Written as the game's level loader (LevelEntityParser) reads it.
            JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            // TypeNameHandling.Auto writes a $type entry wherever a value's runtime type differs
            // from its declared type, so derived entries in lData can be read back as their own
            // types; Vector3Converter handles the Vector3 values.
            settings.Converters.Add(new Vector3Converter());
            string jsonString = JsonConvert.SerializeObject(lData, Formatting.Indented, settings);
            File.WriteAllText(path, jsonString);
        }

        CloseWindow(saveLevelUI);
    }

    private void ModifyDefaultInfo(ref ObjectInfo info, LevelEntity levelEntity)
    {
        // Copies the entity's ObjectID, world position and local scale into info through the ref
        // parameter; rotation is not copied.
        info.ObjectID = levelEntity.ObjectID;
        info.Position = levelEntity.transform.position;
        info.Scale = levelEntity.transform.localScale;
    }

    private void OpenLoadMenu()
    {
        // Old labels are destroyed first so repeated opens do not duplicate entries; each asset
        // under loadLevelPath gets one label named after it, whose selection calls LoadLevel.
        ClearParent(levelParent);

        UnityEngine.Object[] objs = Resources.LoadAll(loadLevelPath);

        foreach (UnityEngine.Object item in objs)
        {
            GameObject level = Instantiate(levelTemplate, levelParent);
            level.GetComponent<CustomLevelLabel>().Init(item.name);
            level.GetComponent<CustomLevelLabel>().OnObjectSelected += LoadLevel;
        }
    }

    public void LoadLevel(Text name)
    {
        UnityEngine.Object[] objs = Resources.LoadAll(loadLevelPath);
        TextAsset text = null;

        foreach (UnityEngine.Object obj in objs)
        {
            // Matching is by substring and the loop does not stop, so the last match wins:
            // searching "arena" with assets "arena" and "arena2" picks whichever comes later in
            // the array. The match is cast to TextAsset.
            if (obj.name.Contains(name.text))
            {
                text = (TextAsset)obj;
            }
        }

        //LevelData
        LevelData lData = null;
        // The parser fills lData from the JSON text through the ref argument. EnterEditState runs
        // after parsing because the theme comes from the file, and it leaves the default spawn
        // locations as the last spawnedObjects entry, which is what gets destroyed next.
        new LevelEntityParser().Load(ref lData, text.text);
        
        //Load prefabs and commons
        EnterEditState(lData.Theme);
        // The level brings its own spawn points in place of the default ones.
        Destroy(spawnedObjects[spawnedObjects.Count - 1]);
        
        // Theme prefabs come from Resources/StreamingAssets/<theme> and shared ones from
        // StreamingAssets/Common; InitLevel receives both lists and spawnedLevelParent.
        List<LevelEntity> entities = new List<LevelEntity>();
        List<LevelEntity> commons = new List<LevelEntity>();
        
        UnityEngine.Object[] objPrefabs = UnityEngine.Resources.LoadAll("StreamingAssets/" + lData.Theme, typeof(LevelEntity));
        foreach (LevelEntity obj in objPrefabs)
        {
            entities.Add(obj);
        }
        
        UnityEngine.Object[] objCommons = Resources.LoadAll("StreamingAssets/Common", typeof(LevelEntity));
        foreach (LevelEntity com in objCommons)
        {
            commons.Add(com);
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR))
        {
            Debug.Log("Entities: " + entities.Count);
            Debug.Log("Commons: " + commons.Count);
        }
        
        lData.InitLevel(entities, commons, spawnedLevelParent);
    }
    
    public void LoadPrefabFolder(string keyword, ref List<LevelEntity> entities)
    {
        // Appends every LevelEntity under Resources/StreamingAssets/<keyword> to the caller's
        // list, which must not be null; existing entries are kept. LoadCommonFolder does the same
        // for the Common folder, matching the loads in LoadLevel.
        UnityEngine.Object[] objs = UnityEngine.Resources.LoadAll("StreamingAssets/" + keyword, typeof(LevelEntity));
        foreach (LevelEntity obj in objs)
        {
            entities.Add(obj);
        }
    }

    public void LoadCommonFolder(ref List<LevelEntity> commons)
    {
        UnityEngine.Object[] objs = Resources.LoadAll("StreamingAssets/Common", typeof(LevelEntity));
        foreach (LevelEntity com in objs)
        {
            commons.Add(com);
        }
    }
    
    private void WelcomeState()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log(">STATE -> WELCOME");

        // Each state method first hides every direct child of this object and then shows its own
        // panels, so a panel left open by a button is closed on any state change.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        welcomeMessageUI.SetActive(true);
    }
    
    private void ThemeSelectState()
    {
        // Leaving for theme selection removes the palette and every tracked spawned object.
        ClearParent(prefabParent);
        ClearSpawnedObjects();
        
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log(">STATE -> SELECT THEME");

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        themeSelectUI.SetActive(true);
    }
    
    private void EditingState()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log(">STATE -> EDITING");

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        objectListUI.SetActive(true);
        toolTipUI.SetActive(true);
    }

    private void TestingState()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.LEVEL_EDITOR)) Debug.Log(">STATE -> TESTING");

        // Shows only the tool tip; the object list stays hidden.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        toolTipUI.SetActive(true);
    }
}
