/*
 * Serializable data for one tank: owner, health and movement values, linked components, material
 * and palette, rumble flag, honk sounds and score. Two events report changes to listeners.
 * ColorKey raises OnColorKeyChanged after refreshing ColorPalette from ColorMenu.
 * UpdatePlayerMaterial sets the material and palette directly and raises OnPlayerMaterialUpdated.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TankPropertiesContent
{
    [Header("Owner")]
    [SerializeField]
    private Players player = Players.NONE;
    public Players Player { get { return player; } set { player = value; } }
    /// <summary>
    /// Has no SerializeField attribute, so Unity does not save the nickname with the other fields.
    /// </summary>
    private string nickname = "";
    public string Nickname { get { return nickname; } set { nickname = value; } }

    [Header("Properties")]
    [SerializeField]
    private int health = 100;
    public int Health { get { return health; } set { health = value; } }

    [SerializeField]
    private float tankInvincibleTime = 0.1f;
    public float TankInvincibleTime { get { return tankInvincibleTime; } set { tankInvincibleTime = value; } }

    [SerializeField]
    private bool tankInvulnerable;
    public bool TankInvulnerable { get { return tankInvulnerable; } set { tankInvulnerable = value; } }

    [SerializeField]
    private float targetMovementSpeed = 10.0f;
    public float TargetMovementSpeed { get { return targetMovementSpeed; } set { targetMovementSpeed = value; } }

    [SerializeField]
    private float currentMovementSpeed;
    public float CurrentMovementSpeed { get { return currentMovementSpeed; } set { currentMovementSpeed = value; } }

    [SerializeField]
    private float maxMovementSpeed = 20.0f;
    public float MaxMovementSpeed { get { return maxMovementSpeed; } set { maxMovementSpeed = value; } }

    [SerializeField]
    private float initialSpeed;
    public float InitialSpeed { get { return initialSpeed; } set { initialSpeed = value; } }

    [SerializeField]
    private float tankMoveDirection;
    public float TankMoveDirection { get { return tankMoveDirection; } set { tankMoveDirection = value; } }

    [Header("Other")]
    [SerializeField]
    private TankBehaviour tank = null;
    public TankBehaviour Tank { get { return tank; } set { tank = value; } }
    [SerializeField]
    private TankInput tankInput = null;
    public TankInput TankInput { get { return tankInput; } set { tankInput = value; } }


    [Header("Material")]
    [SerializeField]
    private Material playerMaterial = null;
    public Material PlayerMaterial
    {
        get { return playerMaterial; }
        set { playerMaterial = value; }
    }
    [SerializeField]
    private UnityEngine.Material playerOutlineMaterial = null;
    public UnityEngine.Material PlayerOutlineMaterial { get => playerOutlineMaterial; set => playerOutlineMaterial = value; }
    /// <summary>
    /// Starts as "undefined", so the first real key assigned always counts as a change.
    /// </summary>
    private string colorKey = "undefined";
    /// <summary>
    /// Public field because the ColorKey setter passes it as the out target of the palette lookup.
    /// </summary>
    public ColorPalette ColorPalette;
    public string ColorKey
    {
        get { return colorKey; }
        // Assigning the current value again does nothing: no log, no lookup and no event. A new
        // value is stored first, then the palette is refreshed, and only then are listeners
        // notified, so handlers see the matching palette.
        set
        {
            if (value != colorKey)
            {
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
                    Debug.Log("<color=magenta>Setting TankProperties Color Index: </color>" + value);
                colorKey = value;

                ColorMenu.Instance.GetPaletteFromKey(colorKey, out ColorPalette);

                OnColorKeyChanged?.Invoke(this);
            }
        }
    }
    [Header("Rumble")]
    [SerializeField]
    private bool gameRumble = true;
    public bool GameRumble
    {
        get { return gameRumble; }
        set { gameRumble = value; }
    }

    [Header("Audio")]
    [SerializeField]
    private AudioClipListVariable honkSounds;
    public List<AudioClip> AllHonkSounds { get { return honkSounds.Variable; } }
    /// <summary>
    /// Write-only, so the honk list can only be read through AllHonkSounds or RandomHonkSound.
    /// </summary>
    public AudioClipListVariable SetHondSounds { set { honkSounds = value; } }
    /// <summary>
    /// The int overload of Random.Range leaves out the upper bound, so with 3 clips the index is 0,
    /// 1 or 2.
    /// </summary>
    public AudioClip RandomHonkSound { get { return honkSounds.Variable[UnityEngine.Random.Range(0, honkSounds.Variable.Count)]; } }

    [Header("GameMode Related")]
    [SerializeField]
    private float score;
    public float Score { get { return score; } set { score = value; } }

    /// <summary>
    /// Handlers receive this object, so listeners subscribed to several tanks can tell which one
    /// changed.
    /// </summary>
    public Action<TankPropertiesContent> OnColorKeyChanged;
    public Action<TankPropertiesContent> OnPlayerMaterialUpdated;


    /// <summary>
    /// Unlike the ColorKey setter, this leaves colorKey as it is and raises its event on every
    /// call, even when the same material is passed again.
    /// </summary>
    public void UpdatePlayerMaterial(Material mat, ColorPalette colorPalette)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.COLOR))
            Debug.Log("<color=magenta>Update Player Material</color>");

        playerMaterial = mat;
        ColorPalette = colorPalette;

        OnPlayerMaterialUpdated?.Invoke(this);
    }
}
