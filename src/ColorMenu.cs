/*
 * Hands out color palettes to players, tracking which are taken, and paints each tank's material
 * from its palette. Palettes load from Resources into a sorted static list plus a key dictionary,
 * and usedMaterials keeps one taken flag per list index. Tank-list events create and drop
 * per-player SelecterData, and in the lobby Update turns left and right presses into NextColor,
 * which on a Bolt client only sends a ColorChangeEvent to the server, while on the server it
 * claims the next free palette, updates the tank's key, saves a local player's choice and raises
 * OnNextColor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorMenu : MonoBehaviour {
    /// <summary>
    /// Static and refilled by every Initialize, so a second ColorMenu, as after a scene reload,
    /// starts from the loaded palettes alone.
    /// </summary>
    public static List<ColorPalette> colorPalettes = new List<ColorPalette>();
    /// <summary>
    /// Keyed by palette Key and filled in the same loop as colorPalettes, so any key it resolves
    /// also has an index in the list.
    /// </summary>
    private static Dictionary<string, ColorPalette> colorPaletteDictionary = new Dictionary<string, ColorPalette>();

    [SerializeField] private TankPropertiesList tanks;
    public static Action<TankPropertiesContent> OnColorChange;

    [SerializeField]
    private Dictionary<Players, SelecterData> allSelecterData = new Dictionary<Players, SelecterData>();

    [SerializeField]
    private List<bool> usedMaterials = new List<bool>();

    public Action<SelecterData> OnNextColor;

    public static Action<List<bool>> OnAvailableColorListChanged;

    public static string localPlayerColorKey = "undefined";
    public static string undefinedColorKey = "undefined";

    private string mainTex = "_MainTex";
    private string rimColor = "_RimColor";
    private string silhouetteColor = "_SilhouetteColor";
    private string energyColor = "_EnergyColor";
    private string textColor = "_TextColor";

    [SerializeField]
    private List<ColorPalette> defaultPalette = new List<ColorPalette>();

    private bool initialized = false;

    public static ColorMenu Instance;
    #region Getters

    /// <summary>
    /// Scratch out target shared by ColorAvailable and GetIndexOfKey.
    /// </summary>
    private ColorPalette tempColorPalette;

    /// <summary>
    /// A key that resolves to no palette in the list is not available.
    /// </summary>
    public bool ColorAvailable(string colorKey) {
        if (!GetPaletteFromKey(colorKey, out tempColorPalette)) return false;

        int index = GetIndexOfPalette(tempColorPalette);

        return !usedMaterials[index];
    }

    /// <summary>
    /// An unknown key maps to index 0 rather than -1.
    /// </summary>
    public int GetIndexOfKey(string key) {

        if (GetPaletteFromKey(key, out tempColorPalette)) {
            return GetIndexOfPalette(tempColorPalette);
        } else return 0;
    }

    public int GetIndexOfPalette(ColorPalette palette) {
        int index;

        try {
            // IndexOf yields -1 for a palette not in the list.
            index = colorPalettes.IndexOf(palette);
        } catch {
            index = -1;
        }

        return index;
        
    }


    public string GetKeyFromIndex(int index) {
        return colorPalettes[index].Key;
    }

    /// <summary>
    /// On a client NextColor only sends an event, so the key returned there is the one held before
    /// the change.
    /// </summary>
    public string ChangeColor(int player, int direction) {
        if (allSelecterData.TryGetValue((Players)player, out SelecterData selecterData)) {
            NextColor(selecterData, (Direction)direction);
        }

        return selecterData.CurrentPaletteKey;
    }
    public Dictionary<Players, SelecterData> GetSelecterData() {
        return allSelecterData;
    }
    #endregion

    #region UnityMessages
    private void OnDestroy() {
        allSelecterData.Clear();
        tanks.OnTankAdded -= Activate;
        tanks.OnTankRemoved -= Deactivate;

    }
    /// <summary>
    /// Skips setup when an earlier GetPaletteFromKey call has already run Initialize.
    /// </summary>
    private void Awake() {
        if (!initialized) Initialize();
    }

    /// <summary>
    /// Per-player selection state: the player, its input, its tank material and the key of the
    /// palette it holds.
    /// </summary>
    public class SelecterData {
        private TankInput input;
        private Material playerMaterial;

        private Players player = Players.NONE;
        private string currentPaletteKey = "";

        public SelecterData(Players player, TankInput input, Material playerMaterial) {
            this.player = player;
            this.input = input;
            this.playerMaterial = playerMaterial;
        }

        public void Clean() {

        }

        #region Getters and Setters

        public Players Player {
            get { return player; }
            set { player = value; }
        }
        public Rewired.Player RewiredPlayer {
            get { return input.RewiredPlayer; }
        }
        public string CurrentPaletteKey {
            get { return currentPaletteKey; }
            set { currentPaletteKey = value; }
        }
        public Material PlayerMaterial {
            get { return playerMaterial; }
            set { playerMaterial = value; }
        }
        #endregion

    }
    #endregion
    private void Initialize() {
        initialized = true;
        // Instance points at the most recently initialized menu.
        Instance = this;

        GetPalettes();
        
        tanks.OnTankAdded += Activate;
        tanks.OnTankRemoved += Deactivate;

        for (int i = 0; i < colorPalettes.Count; i++) {
            usedMaterials.Add(false);
        }
    }

    /// <summary>
    /// Runs when a tank joins the list. The player must not already have SelecterData, since
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    private void Activate(TankPropertiesContent tank) {
        var player = tank.Player;
        var input = tank.Tank.GetComponent<TankInput>();

        SelecterData selecterData = new SelecterData(tank.Player, input, tank.PlayerMaterial);
        allSelecterData.Add(tank.Player, selecterData);

        // With no saved key, the search starts at the palette whose texture is the material's
        // current main texture; if none matches, nothing is assigned and CurrentPaletteKey stays
        // empty.
        if (tank.ColorKey == undefinedColorKey) {
            // Client doesn't have saved key for player, so give default
             if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR)) Debug.Log("Assigning default colors");
            for (int i = 0; i < colorPalettes.Count; i++) {
                if (colorPalettes[i].Texture == tank.PlayerMaterial.GetTexture(mainTex)) {
                    // Find available material to use
                    while (usedMaterials[i]) {
                        // Example with four palettes, a match at 2 and palettes 2 and 3 taken: i
                        // goes to 3, then (4 + 3 + 1) % 4 = 0.
                        i = (colorPalettes.Count + i + 1) % colorPalettes.Count; // Incremental loop
                    }

                    // Update current index
                    string colorKeyToChangeTo = colorPalettes[i].Key;

                    // Switch until you get one that you can use. CheckAvailable
                    if (!ColorAvailable(colorKeyToChangeTo)) {
                        if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR)) Debug.Log("Color " + colorKeyToChangeTo + " is not available");

                        selecterData.CurrentPaletteKey = colorKeyToChangeTo;
                        NextColor(selecterData, Direction.RIGHT);
                    } else {
                        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR)) Debug.Log("Color " + i + " is available");
                        // Update material
                        usedMaterials[i] = true;
                        OnAvailableColorListChanged?.Invoke(usedMaterials);
                        selecterData.CurrentPaletteKey = colorKeyToChangeTo;
                        tank.ColorKey = colorKeyToChangeTo;
                        SetColor(tank);

                        // Save tank material color
                        SaveColorData(tank.Player, colorKeyToChangeTo);

                        OnNextColor?.Invoke(selecterData);
                    }
                    break;
                }
            }
        } else {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR)) Debug.Log("Assigning color from client");
            // Client have saved key for player
            // Check if the key is available
            string colorKeyToChangeTo = tank.ColorKey;

            // A saved key that is already taken makes NextColor step right from it, which on the
            // server claims the next free palette.
            if (!ColorAvailable(colorKeyToChangeTo)) {
                selecterData.CurrentPaletteKey = colorKeyToChangeTo;
                NextColor(selecterData, Direction.RIGHT);
            } else {

                usedMaterials[GetIndexOfKey(colorKeyToChangeTo)] = true;
                OnAvailableColorListChanged?.Invoke(usedMaterials);
                selecterData.CurrentPaletteKey = colorKeyToChangeTo;
                tank.ColorKey = colorKeyToChangeTo;
            }
        }

        
    }

    /// <summary>
    /// Frees the flag of the key the player held and drops its entry; for a player without an
    /// entry, only the no-op Remove runs.
    /// </summary>
    private void Deactivate(TankPropertiesContent tank) {
        var player = tank.Player;
        var input = tank.Tank.GetComponent<TankInput>();

        if (allSelecterData.TryGetValue(tank.Player, out SelecterData selecterData)) {
            // Free up material to be used
            usedMaterials[GetIndexOfKey(selecterData.CurrentPaletteKey)] = false;
            selecterData.Clean();
            OnAvailableColorListChanged?.Invoke(usedMaterials);
        }

        allSelecterData.Remove(tank.Player);
    }

    /// <summary>
    /// Listeners are notified once per cleared flag, each time with the partly cleared list.
    /// </summary>
    public void ResetUsedMaterials() {
        for (int i = 0; i < usedMaterials.Count; i++) {
            usedMaterials[i] = false;
            OnAvailableColorListChanged?.Invoke(usedMaterials);
        }
    }

    /// <summary>
    /// Clearing both collections first lets a reload start fresh; the list is sorted afterwards, so
    /// list indices and usedMaterials follow the comparer's order rather than load order.
    /// </summary>
    private void GetPalettes() {
        colorPalettes.Clear();
        colorPaletteDictionary.Clear();
        foreach (ColorPalette palette in Resources.LoadAll<ColorPalette>(AssetPathsUtil.colorPallettes)) {
            colorPalettes.Add(palette);
            colorPaletteDictionary.Add(palette.Key, palette);
        }
        SortColorPalette();
    }

    private void SortColorPalette() {
        colorPalettes.Sort(new SortColorPalette());
    }

    #region Input Handling
    /// <summary>
    /// Only in the lobby state; if both buttons go down in the same frame, left wins.
    /// </summary>
    void Update() {
        if(GameManager.gameState == GameState.LOBBY) {
            foreach (var selecterData in allSelecterData.Values) {
                if (selecterData.RewiredPlayer != null) {
                    if (selecterData.RewiredPlayer.GetButtonDown(RewiredInputStrings.lobbyChangeColorLeft)) {
                        NextColor(selecterData, Direction.LEFT);
                    } else if (selecterData.RewiredPlayer.GetButtonDown(RewiredInputStrings.lobbyChangeColorRight)) {
                        NextColor(selecterData, Direction.RIGHT);
                    }
                }
            }
        }
    }

    private void NextColor(SelecterData selecterData, Direction dir) {

        // Clients forward presses only for tanks IsPlayerOrNpcLocalTank accepts, as a reliable
        // ordered event to the server carrying the key held now.
        if (BoltNetwork.IsClient) { // Send event to host

            if (!TankPropertiesList.IsPlayerOrNpcLocalTank(selecterData.Player)) return;

            ColorChangeEvent ev = ColorChangeEvent.Create(Bolt.GlobalTargets.OnlyServer, Bolt.ReliabilityModes.ReliableOrdered);

            ev.Player = (int)selecterData.Player;
            ev.Direction = (int)dir;
            ev.CurrentColorKey = selecterData.CurrentPaletteKey;

            ev.Send();
        } else if (BoltNetwork.IsServer) {
            // handle input

            if (Time.timeScale != 1.0f) {
                return;
            }

            string currentKey = selecterData.CurrentPaletteKey;
            string previousKey = currentKey;

            currentKey = FindNextAvailable(currentKey, dir);

            // Releasing the old flag before claiming the new one leaves the flag set if both keys
            // are the same.
            usedMaterials[GetIndexOfKey(previousKey)] = false;
            usedMaterials[GetIndexOfKey(currentKey)] = true;
            OnAvailableColorListChanged?.Invoke(usedMaterials);

            selecterData.CurrentPaletteKey = currentKey;

            var player = selecterData.Player;
            tanks.GetTank(selecterData.Player).ColorKey = currentKey;

            SaveColorData(player, currentKey);

            OnNextColor?.Invoke(selecterData);
        }
    }

    /// <summary>
    /// Only a local tank's choice is stored: in single player that is PLAYER1, otherwise whatever
    /// IsPlayerOrNpcLocalTank accepts; the key goes into localPlayerColorKey and
    /// PlayerPrefs_TankSettings.
    /// </summary>
    public void SaveColorData(Players player, string colorKey) {
        if (BoltNetwork.IsSinglePlayer && player == Players.PLAYER1) {
             if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR)) Debug.Log("<color=green>Save Color Data: </color>" + colorKey + ", Player: " + player);

            localPlayerColorKey = colorKey;

            PlayerPrefs_TankSettings.StoreTankColor(colorKey);
        } else if (!BoltNetwork.IsSinglePlayer && TankPropertiesList.IsPlayerOrNpcLocalTank(player)) {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR)) Debug.Log("<color=green>Save Color Data: </color>" + colorKey + ", Player: " + player);

            localPlayerColorKey = colorKey;

            PlayerPrefs_TankSettings.StoreTankColor(colorKey);
        }
    }

    /// <summary>
    /// Copies the palette's main texture and rim, silhouette, energy and text colors into the tank
    /// material's shader properties, then hands the material and palette to the tank and raises
    /// OnColorChange.
    /// </summary>
    public void SetColor(TankPropertiesContent tank) {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR)) Debug.Log("Tank material updated for " + tank.Player + ", with index " + tank.ColorKey);
        if (colorPalettes.Count > 0 && tank != null) {
            var tankMaterial = tank.PlayerMaterial;
            if (tankMaterial == null) tankMaterial = tank.PlayerMaterial;

            try {
                GetPaletteFromKey(tank.ColorKey, out ColorPalette palette);

                tankMaterial.SetTexture(mainTex, palette.Texture);

                tankMaterial.SetColor(rimColor, palette.RimColor);

                tankMaterial.SetColor(silhouetteColor, palette.SilhouetteColor);

                tankMaterial.SetColor(energyColor, palette.EnergyColor);

                tankMaterial.SetColor(textColor, palette.TextColor);

                tank.UpdatePlayerMaterial(tankMaterial, palette);

                OnColorChange?.Invoke(tank);
            } catch (ArgumentOutOfRangeException) {
            }
        }
    }

    /// <summary>
    /// Steps one index with wraparound and recurses while it lands on a taken palette. Example with
    /// five palettes: LEFT from 0 goes to 4, RIGHT from 4 goes to 0.
    /// </summary>
    private string FindNextAvailable(string key, Direction dir) {
        int currentIndex = GetIndexOfKey(key);

        switch (dir) {
            case Direction.LEFT:

                currentIndex--;
                if (currentIndex < 0) currentIndex = colorPalettes.Count - 1;

                break;
            case Direction.RIGHT:

                currentIndex = (currentIndex + 1) % colorPalettes.Count;

                break;
        }

        key = GetKeyFromIndex(currentIndex);

        if (usedMaterials[currentIndex]) {
            key = FindNextAvailable(key, dir);
        }

        return key;
    }

    /// <summary>
    /// Applies a key straight to SelecterData and the tank without changing usedMaterials or the
    /// material; the player must have SelecterData, since the indexer throws KeyNotFoundException
    /// otherwise.
    /// </summary>
    public void ChangeColorFromEvent(string key, TankPropertiesContent tank) {
        GetSelecterData()[tank.Player].CurrentPaletteKey = key;
        tank.ColorKey = key;

        SaveColorData(tank.Player, key);
    }

    #endregion

    public static ColorPalette GetColorPalette(int index) {
        return colorPalettes[index];
    }

    /// <summary>
    /// Runs Initialize on first use, so lookups made before Awake still see loaded palettes.
    /// </summary>
    public bool GetPaletteFromKey(string key, out ColorPalette palette) {
        if (!initialized) Initialize();
        return colorPaletteDictionary.TryGetValue(key, out palette);
    }

    public string FindNextAvailable(string key) {
        return FindNextAvailable(key, Direction.RIGHT);
    }

    /// <summary>
    /// Tries, in order, the key itself, each entry of defaultPalette in list order, then the next
    /// free palette to the right of the key.
    /// </summary>
    public string CheckAvailableOrFindNext(string key) {
        // Is the key availabe
        if (ColorAvailable(key)) return key;
        else {
            // Check for other default color availability
            foreach (ColorPalette palette in defaultPalette) {
                if (ColorAvailable(palette.Key)) return palette.Key;
            }

            // Find the most fitting next available color
            return FindNextAvailable(key);
        }
    }

    public string GetDefaultColorKey(Players player) {
        // defaultPalette needs an entry at the player's enum value. If that default is taken, the
        // first free default wins; otherwise the search scans right from the player's own default.
        if (ColorAvailable(defaultPalette[(int)player].Key)) return defaultPalette[(int)player].Key;
        else {
            foreach (ColorPalette palette in defaultPalette) {
                if (ColorAvailable(palette.Key)) return palette.Key;
            }
            return CheckAvailableOrFindNext(defaultPalette[(int)player].Key);
        } 
    }
}
