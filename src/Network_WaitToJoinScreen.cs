/*
 * Shows a waiting screen with a themed background and one info panel per tank, and drives an FMOD
 * snapshot while it is shown. ToggleActive switches between Activate and Deactivate. Activate
 * builds panels for the current tanks, subscribes to the tank list's add and remove events and
 * starts the snapshot; Deactivate undoes those steps. While the screen is active, Update copies
 * each tracked tank's health fraction, score and colour into its panel every frame.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class Network_WaitToJoinScreen : MonoBehaviour
{
    private bool active;
    
    [Header("Wait for Join parent")] 
    [SerializeField] private GameObject visual;

    [Header("Helpers")] 
    [SerializeField] private ScoreList scoreList;
    [SerializeField] private TankPropertiesList tankList;
    [SerializeField] private IntVariable maxHealth;

    [Header("Info Panel")]
    [SerializeField] private Transform infoPanelParent;
    [SerializeField] private Network_InfoPanel infoPanelPrefab;
    /// <summary>
    /// Maps each player to the panel that per-frame updates and RemoveInfoPanel act on.
    /// </summary>
    private Dictionary<Players, Network_InfoPanel> infoPanels = new Dictionary<Players, Network_InfoPanel>();

    [Header("Audio")]
    [EventRef] [SerializeField] private string waitScreenSnapshotEvent;
    private EventInstance waitScreenSnapshot;
    private ParameterInstance waitScreenSnapshotIntensity;

    private Image backgroundImageComponent;
    [SerializeField] private Sprite defaultBackground;
    [SerializeField] private Sprite trafficBackground;
    [SerializeField] private Sprite naturalBackground;
    [SerializeField] private Sprite laserBackground;
    [SerializeField] private Sprite electricBackground;
    [SerializeField] private Sprite dungeonBackground;
    [SerializeField] private Sprite iceBackground;
    
    public bool Active => active;
    
    private void Start()
    {
        // The snapshot instance is created once here and reused on every activation, with its
        // intensity starting at 0.
        waitScreenSnapshot = RuntimeManager.CreateInstance(waitScreenSnapshotEvent);
        waitScreenSnapshot.getParameter("waitScreenSnapshot_Intensity", out waitScreenSnapshotIntensity);
        waitScreenSnapshotIntensity.setValue(0);
        FindBackgroundComponent();
    }

    private void FindBackgroundComponent()
    {
        backgroundImageComponent = visual.GetComponent<Image>();
    }

    public void ToggleActive(bool toggle, int theme = 0)
    {
        active = toggle;
        if (active)
        {
            Activate(theme);
        }
        else
        {
            Deactivate();
        }
    }

    private void Activate(int theme)
    {
        // Clearing only drops the mappings; panel objects from an earlier activation were already
        // destroyed by Deactivate.
        infoPanels.Clear();
        FindBackgroundComponent();
        SetBackgroundImage(theme);
        
        visual.SetActive(true);
        gameObject.SetActive(true);

        // Panels are built for tanks already in the list before subscribing, so later tanks arrive
        // through OnTankAdded.
        foreach (var tank in tankList.Variable)
        {
            AddInfoPanel(tank);
        }
        
        tankList.OnTankAdded += AddInfoPanel;
        tankList.OnTankRemoved += RemoveInfoPanel;
        
        waitScreenSnapshot.start();
        waitScreenSnapshotIntensity.setValue(1f);
    }

    private void AddInfoPanel(TankPropertiesContent tank)
    {
        Network_InfoPanel newPanel = Instantiate(infoPanelPrefab, infoPanelParent);
        Players player = tank.Player;
        int score = scoreList.GetPlayerScore(player);
        newPanel.Initialize(tank.PlayerMaterial.GetColor("_TextColor"), tank.Nickname, score, tank.Health);
        // If the player already has a panel, the new one is still created but isn't tracked. It
        // then gets no updates and is removed only by the child sweep in Deactivate.
        if (!infoPanels.ContainsKey(player))
            infoPanels.Add(player, newPanel);
    }
    
    private void RemoveInfoPanel(TankPropertiesContent tank)
    {
        if (infoPanels.TryGetValue(tank.Player, out var panel))
        {
            Destroy(panel.gameObject);
            infoPanels.Remove(tank.Player);
        }
    }

    private void Deactivate()
    {
        tankList.OnTankAdded -= AddInfoPanel;
        tankList.OnTankRemoved -= RemoveInfoPanel;

        // The loop stops at index 1, so the parent's first child is kept. Example: with 4
        // children, indices 3, 2 and 1 are destroyed.
        for (int i = infoPanelParent.childCount - 1; i >= 1; i--)
        {
            Destroy(infoPanelParent.GetChild(i).gameObject);
        }
        
        visual.SetActive(false);
        gameObject.SetActive(false);
        
        // The intensity is dropped to 0 first, and the snapshot then stops with a fade-out.
        waitScreenSnapshotIntensity.setValue(0f);
        waitScreenSnapshot.stop(STOP_MODE.ALLOWFADEOUT);
    }

    private void Update()
    {
        if (active)
        {
            UpdateInfoPanels();
        }
    }

    private void UpdateInfoPanels()
    {
        foreach (var tank in tankList.Variable)
        {
            if (infoPanels.TryGetValue(tank.Player, out var panel))
            {
                // Both values are cast to float, because integer division would give 0. Example:
                // health 50 with maxHealth 100 gives 0.5.
                var healthPercent = (float) tank.Health / (float) maxHealth.Variable;
                panel.UpdateHealth(healthPercent);
                var score = scoreList.GetPlayerScore(tank.Player);
                panel.UpdateScore(score);
                // The colour is read again each frame, so a change to the tank's material shows on
                // its panel.
                Color newColor = tank.PlayerMaterial.GetColor("_TextColor");
                panel.UpdateColor(newColor);
            }
        }
    }

    private void SetBackgroundImage(int theme)
    {
        // Only logs; the switch below still assigns to the component.
        if (backgroundImageComponent == null && TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            Debug.LogError("Background image component of " + "'" + "WaitToJoinScreen" + "'" + " is null");
        // The int is cast to Theme, and any value without a case of its own gets
        // defaultBackground.
        switch ((Theme) theme)
        {
            case Theme.Natural:
                backgroundImageComponent.sprite = naturalBackground;
                break;
            case Theme.Traffic:
                backgroundImageComponent.sprite = trafficBackground;
                break;
            case Theme.Laser:
                backgroundImageComponent.sprite = laserBackground;
                break;
            case Theme.Dungeon: // dungeon
                backgroundImageComponent.sprite = dungeonBackground;
                break;
            case Theme.Electric:
                backgroundImageComponent.sprite = electricBackground;
                break;
            case Theme.Ice:
                backgroundImageComponent.sprite = iceBackground;
                break;
            default:
                backgroundImageComponent.sprite = defaultBackground;
                break;
        }
    }
}
