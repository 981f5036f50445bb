/*
 * Draws a software crosshair image at the mouse position and keeps the system cursor hidden. The
 * image shows only while the keyboard control scheme is active. LateUpdate moves the image and
 * sets the cursor lock: confined, unless a menu is open or confinedMouse is off. With debug
 * features enabled, the period and comma keys cycle the crosshair sprite and color.
 */
using Rewired;

using UnityEngine;
using UnityEngine.UI;

public class MouseCursor : MonoBehaviour
{
    [SerializeField]
    private Image cursor;

    [SerializeField]
    private Sprite[] crosshairSprites;
    [SerializeField]
    private Color[] crosshairColors;

    [SerializeField]
    private bool confinedMouse = true;

    private int currentCrossHairSpriteIndex;
    private int currentCrossHairColorIndex;

    private Rewired.Player rewiredPlayer;

    System.Action<InputActionEventData> gotInput;

    private void Start()
    {
        // Finds the index of the sprite already on the image, so cycling continues from it. If
        // none matches, the index stays 0.
        for(int i = 0; i < this.crosshairSprites.Length; i++)
        {
            if(this.crosshairSprites[i] == this.cursor.sprite)
            {
                this.currentCrossHairSpriteIndex = i;
                break;
            }
        }

        this.rewiredPlayer = ReInput.players.GetPlayer(0);
        // Hidden until ChangeControllerScheme reports the keyboard scheme.
        cursor.enabled = false;
        ControlSchemeDetecter.OnControlSchemeChanged += this.ChangeControllerScheme;
        Cursor.visible = false;
    }

    private void Update()
    {
        if (Debug_FeatureSelect.DebugFeaturesEnabled && Input.GetKeyDown(KeyCode.Period))
        {
            this.SelectNextCrossHairSprite(1);
        }

        if (Debug_FeatureSelect.DebugFeaturesEnabled && Input.GetKeyDown(KeyCode.Comma))
        {
            this.SelectNextCrossHairColor(1);
        }
    }

    private void SelectNextCrossHairSprite(int direction)
    {
        // Wraps around the array. With 3 sprites, index 2 plus 1 gives 0.
        this.currentCrossHairSpriteIndex = (this.currentCrossHairSpriteIndex + direction) % this.crosshairSprites.Length;
        this.cursor.sprite = this.crosshairSprites[this.currentCrossHairSpriteIndex];
    }

    private void SelectNextCrossHairColor(int direction)
    {
        // Same wrap as the sprite index, applied to the color list.
        this.currentCrossHairColorIndex = (this.currentCrossHairColorIndex + direction) % this.crosshairColors.Length;
        this.cursor.color = this.crosshairColors[this.currentCrossHairColorIndex];
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate, so the image follows the mouse after every Update for the frame has
        // run.
        this.UpdateCursorPosition();
        this.CheckCursorLockMode();
    }

    private void UpdateCursorPosition()
    {
        if (this.cursor.enabled)
        {
            this.cursor.rectTransform.position = Input.mousePosition;
        }
    }

    private void CheckCursorLockMode()
    {
        if (InputManagerControlMapEnabler.InMenu || !confinedMouse)
        {
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
    }

    private void ChangeControllerScheme(ControlScheme controlScheme, ControllerTypes controller)
    {
        // The image is enabled only for the keyboard scheme. Any other scheme hides it.
        this.cursor.enabled = controlScheme == ControlScheme.Keyboard;

        if (InputManagerControlMapEnabler.InMenu || !confinedMouse)
        {
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Confined;
        }

        // Moves the image straight away, so it does not appear at an old position for a frame.
        this.UpdateCursorPosition();
    }
}
