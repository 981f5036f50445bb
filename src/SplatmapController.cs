/*
 * Initializes the DrawToTexture on this GameObject. It clears the splat map when a level unloads,
 * when the Bolt initializer reaches Started, when the online menu state changes, or on destroy.
 * Holding K and pressing C clears the map; K with F toggles fading.
 */
using UnityEngine;

public class SplatmapController : MonoBehaviour
{
    [SerializeField] private DrawToTexture splatmapPainter;

    void Start()
    {
        // Replaces any inspector-assigned reference with the component on this object.
        splatmapPainter = GetComponent<DrawToTexture>();
        splatmapPainter.Initialize();
        LevelManager.OnLevelUnloaded += CleanSplatMap;
        
        InitBolt.OnInitializerStateChanged += OnInitializerStateChanged;
        IngameNetworkMenu.OnMenuStateChanged += OnOnlineMenuStateChanged; 
    }

    private void OnDestroy()
    {
        // Unsubscribes from the static events so they no longer reference this destroyed object.
        LevelManager.OnLevelUnloaded -= CleanSplatMap;
        InitBolt.OnInitializerStateChanged -= OnInitializerStateChanged;
        IngameNetworkMenu.OnMenuStateChanged -= OnOnlineMenuStateChanged;
        CleanSplatMap();
    }

    private void CleanSplatMap()
    {
        splatmapPainter.CleanSplatMap();
    }

    void OnInitializerStateChanged(InitBolt.InitializerState initializerState)
    {
        if (initializerState == InitBolt.InitializerState.Started)
            CleanSplatMap();
    }
    
    void OnOnlineMenuStateChanged(IngameNetworkMenu.MenuState menuState)
    {
        CleanSplatMap();
    }
    
    void Update()
    {
        if (Input.GetKey(KeyCode.K))
        {  
            if (Input.GetKeyDown(KeyCode.C))
            {
                CleanSplatMap();
            }
            else if(Input.GetKeyDown(KeyCode.F))
            {
                splatmapPainter.ToggleFadeOverTime();
            }
        }
    }
}
