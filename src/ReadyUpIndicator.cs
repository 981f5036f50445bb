using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RewiredConsts;
using Rewired;
using Player = Rewired.Player;

/// <summary>
/// Screen-space ready marker that follows one tank and shows its ready state through a pop-up.
/// </summary>
public class ReadyUpIndicator : MonoBehaviour
{
    private Material playerMaterial;

    // Ready up data
    private bool ready;
    /// <summary>
    /// The owning player slot; not read in this class.
    /// </summary>
    public Players Player { get; set; }

    // GameObject references
    [SerializeField]
    private GameObject readyUpBouble;
    [SerializeField]
    private PopUpText popUp;

    //* Debug attributes and stuff
    private TextMeshProUGUI readyText;
    private Color currentColor;

    // Cache variables
    private RectTransform readyUpParent;
    private Camera cameraRef;

    // Active (visible)
    private bool isActive;

    [SerializeField, EventRef]
    private string readyToggleSnd;

    private Transform followTransform;

    private TankPropertiesContent tankProperties;


    /********* Unity standard methods ***********/
    void Start()
    {
        readyUpParent = GetComponent<RectTransform>();
        readyText = GetComponentInChildren<TextMeshProUGUI>();
        cameraRef = Camera.main;

        // Starts unready and without a sound, because Toggle only plays audio when passed true.
        Toggle(false);
    }


    /********* Area of publics ***********/
    public void Initialize(TankPropertiesContent tank)
    {                        
        // Color is read from this material each frame, so a later change to its "_TextColor" shows
        // up.
        playerMaterial = tank.PlayerMaterial;
        followTransform = tank.Tank.transform;
        Toggle(false);
    }


    // Used to show / hide the indicator
    public void ToggleActiveState(bool active)
    {
        // Showing or hiding always clears the ready look as well.
        Toggle(false);
        isActive = active;
    }


    // Updated from ReadyUpManager
    // - Cannot update itself because it needs to run in update for movement to prevent jittering
    public void UpdateIndicator()
    {
        if (!isActive)
            return;

        Vector3 pos = cameraRef.WorldToScreenPoint(followTransform.position);
        // Screen-space position set straight from the camera projection.
        readyUpParent.position = pos;

        UpdateColor();
    }


    private void OnEnable()
    {
        // Resets the ready look each time the object is re-enabled.
        if(readyUpBouble != null)
            Toggle(false);
    }


    /********* Properties ***********/
    public bool IsReady
    {
        get { return ready; }
        set { ready = value; }
    }


    /********* Private methods ***********/
    // Change the visualization of the indicator
    public void Toggle(bool ready)
    {
        if (ready)
        {
            // Only the ready transition plays the FMOD one-shot; unready is silent.
            RuntimeManager.PlayOneShot(readyToggleSnd); // Fmod
        }
        this.ready = ready;

        if (popUp != null)
            popUp.Toggle(ready);
    }

    private void UpdateColor()
    {
        if (playerMaterial != null)
        {
            Color color = playerMaterial.GetColor("_TextColor");
            // Writes the text color only on change, avoiding per-frame UI dirtying.
            if (color != currentColor)
            {
                currentColor = color;
                readyText.color = currentColor;
            }
        }
    }
}
