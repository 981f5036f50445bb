/*
 * Runs an emoji radial menu for one player: holding the chatEmoToggle button shows the ring,
 * pointing with the stick or mouse highlights a segment, and releasing the button reports the
 * highlighted element through OnSelectionMade and closes the ring. Initialize has to be called
 * first; it caches the child RadialMenuElements, gives each its index and thumbnail, and splits
 * 360 degrees evenly between them. Each frame ControllerInput turns input into inputDirection,
 * CalculateAngle turns that into an angle from elementParent.up, and SelectMenuElement maps the
 * angle to a segment. lastIndex holds the highlighted element, and isOpeningClosing blocks input
 * while the closing coroutine runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Tanknarok.Chat
{
    public class RadialMenu : MonoBehaviour
    {
        private List<RadialMenuElement> radialMenuElements = new List<RadialMenuElement>();
        private RectTransform rectTransform;
        private Camera mainCamera;
        private int lastIndex = -1;
        /// <summary>
        /// Value meaning no highlighted element; lastIndex is reset to it each time the menu opens.
        /// </summary>
        private int nonSelectedIndex = -1;
        private float degreesPerSegment;
        private Vector3 inputStartPosition;
        private Vector3 inputDirection;
        private bool isOpeningClosing = false;
        private bool isOpen = false;

        [Header("Position")]
        private Transform followTransform;

        [Header("Element Animation")]
        [SerializeField] private bool useAnimation = true;
        [Header("Element Parent Animation")]
        [SerializeField] private bool moveElementParent = true;
        [SerializeField] private float elementParentMovementStrength = 5f;
        [Header("Selection Settings")]
        [SerializeField] private bool deselectWhenNoInput;
        [SerializeField] private Transform elementParent;
        [Header("Audio")]
        [SerializeField, FMODUnity.EventRef] private string hoverSelectSnd;
        [SerializeField, FMODUnity.EventRef] private string selectSnd;

        private Rewired.Player rewiredPlayer;
        private Players owner;
        /// <summary>
        /// Pause between collapsing the other elements and removing the selected one.
        /// </summary>
        private WaitForSeconds selectedBeforeRemove = new WaitForSeconds(0.15f);

        public Action<RadialMenu, int> OnSelectionMade;

        public void Initialize(Players owner, Rewired.Player rewiredPlayer, Transform followTransform, EmojiSettings[] emojiSettings)
        {
            this.owner = owner;
            this.rewiredPlayer = rewiredPlayer;
            this.followTransform = followTransform;

            rectTransform = GetComponent<RectTransform>();
            mainCamera = Camera.main;

            // Both handlers on this event are removed in OnDestroy; ForceCloseMenu only acts when
            // it is passed true.
            MenuNavigation.OnToggleMenu += ForceCloseMenu;

            radialMenuElements.AddRange(GetComponentsInChildren<RadialMenuElement>());
            // emojiSettings must have at least as many entries as there are child elements,
            // matched by position.
            for (int i = 0; i < radialMenuElements.Count; i++)
                radialMenuElements[i].Initialize(i, emojiSettings[i].thumbnail);
            
            // With 8 elements each segment spans 45 degrees.
            degreesPerSegment = 360f / radialMenuElements.Count;

            MenuNavigation.OnToggleMenu += OnMainMenuToggled;
        }

        private void OnMainMenuToggled(bool menuOpen)
        {
            if (menuOpen)
                ForceCloseMenu(false);
        }

        private void OnDestroy()
        {
            MenuNavigation.OnToggleMenu -= ForceCloseMenu;
            MenuNavigation.OnToggleMenu -= OnMainMenuToggled;
        }

        private bool IsElementSelected(int index, float angle)
        {
            // Directions shorter than 0.2 count as no input, which gives the stick a dead zone.
            if (inputDirection.magnitude < 0.2f) return false;
            float left = index * degreesPerSegment;
            float right = left + degreesPerSegment;

            // Both bounds are exclusive: with 45-degree segments an angle of 100 selects element
            // 2, while exactly 90 selects none.
            return angle > left && angle < right;
        }

        private void Update()
        {
            ControllerInput();
        }

        private int CalculateOppositeLeft(int startIndex, int countDivided)
        {
            // Steps countDivided places back and wraps once, which is enough because countDivided
            // is at most half the count; CalculateOppositeRight mirrors this going forward.
            var opposite = startIndex - countDivided;
            if (opposite < 0)
                opposite = radialMenuElements.Count + opposite;

            return opposite;
        }

        private int CalculateOppositeRight(int startIndex, int countDivided)
        {
            var opposite = startIndex + countDivided;
            if (opposite >= radialMenuElements.Count)
                opposite -= radialMenuElements.Count;

            return opposite;
        }

        private int CalculateNextIndex(int currentIndex, int direction)
        {
            // Moves one step and wraps at both ends, e.g. 0 with direction -1 becomes the last
            // index.
            currentIndex += direction;
            if (currentIndex < 0)
                currentIndex = radialMenuElements.Count - 1;
            else if (currentIndex >= radialMenuElements.Count)
                currentIndex = 0;

            return currentIndex;
        }

        private void ForceCloseMenu(bool open)
        {
            if (open)
            {
                isOpen = false;
                ToggleMenuElement(lastIndex, false);
                InstantMenuToggle(false);
            }
        }

        private IEnumerator CloseMenuWithSelection(int selectedIndex)
        {
            // The listener is told before the closing animation starts.
            OnSelectionMade?.Invoke(this, radialMenuElements[selectedIndex].GetElementIndex());

            const bool value = false;
            isOpeningClosing = true;

            // Half the count, rounded down for odd counts; the collapse starts from the element
            // this many places away from the selection.
            int indicesToCheck = radialMenuElements.Count % 2 == 0 ? radialMenuElements.Count / 2 : (radialMenuElements.Count - 1) / 2;
            var indexLeft = CalculateOppositeLeft(selectedIndex, indicesToCheck);
            var indexRight = CalculateOppositeRight(selectedIndex, indicesToCheck);

            // Elements are switched off in pairs moving around both sides toward the selection,
            // one pair per frame when useAnimation is on. With 8 elements and 2 selected, both
            // sides start at 6, then come 5 and 7, 4 and 0, 3 and 1, and the loop ends when the
            // left side reaches 2.
            while (indexLeft != selectedIndex && indexRight != selectedIndex)
            {
                radialMenuElements[indexLeft].SetActive(value);
                if (indexRight != indexLeft)
                    radialMenuElements[indexRight].SetActive(value);
                indexLeft = CalculateNextIndex(indexLeft, -1);
                indexRight = CalculateNextIndex(indexRight, 1);

                if (useAnimation)
                    yield return null;
            }

            if (!value)
                yield return selectedBeforeRemove;

            // The selected element is deselected and hidden last, after the pause.
            radialMenuElements[selectedIndex].Select(false);
            radialMenuElements[selectedIndex].SetActive(value);

            isOpeningClosing = false;
        }

        private void OpenMenu()
        {
            lastIndex = nonSelectedIndex;

            InstantMenuToggle(true);
        }

        private void InstantMenuToggle(bool value)
        {
            for (int i = 0; i < radialMenuElements.Count; i++)
                radialMenuElements[i].SetActive(value);
        }

        //-----------------------------------------------------------------------------------------
        private void ControllerInput()
        {
            // The three branches handle press, release and hold; none runs mid-close, the press
            // needs the menu closed, and release and hold need it open.
            if (rewiredPlayer.GetButtonDown(RewiredInputStrings.chatEmoToggle) && !isOpen && !isOpeningClosing)
            {
                isOpen = true;
                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.PLAYER_EXPRESSION))
                    Debug.Log("OnChatEmoteStart");

                if (ControlSchemeDetecter.IsController)
                {
                    // Stick axes are absolute, so the origin is zero; with a mouse the pointer
                    // position at the press becomes the centre and the menu stays drawn there.
                    inputStartPosition = Vector3.zero;
                }
                else
                {
                    inputStartPosition = Input.mousePosition;
                }

                inputDirection = Vector3.zero;
                MoveElementParent();

                OpenMenu();
            }
            else if (rewiredPlayer.GetButtonUp(RewiredInputStrings.chatEmoToggle) && isOpen && !isOpeningClosing)
            {
                isOpen = false;

                // With nothing highlighted the ring is hidden at once and no selection is
                // reported.
                if (lastIndex != -1)
                    StartCoroutine(CloseMenuWithSelection(lastIndex));
                else
                    InstantMenuToggle(false);

                if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.PLAYER_EXPRESSION))
                    Debug.Log("OnChatEmoteEnd");
            }
            else if (rewiredPlayer.GetButton(RewiredInputStrings.chatEmoToggle) && isOpen && !isOpeningClosing)
            {
                if (ControlSchemeDetecter.IsController)
                {
                    inputDirection.x = rewiredPlayer.GetAxis(RewiredInputStrings.chatEmoHorizontal);
                    inputDirection.y = rewiredPlayer.GetAxis(RewiredInputStrings.chatEmoVertical);
                        
                    // With a controller the menu tracks followTransform's screen position every
                    // frame.
                    rectTransform.position = mainCamera.WorldToScreenPoint(followTransform.position);
                }
                else
                {
                    inputDirection = Input.mousePosition - inputStartPosition;
                    // Clamping to length 1 keeps the element parent's offset within
                    // elementParentMovementStrength.
                    inputDirection = Vector3.ClampMagnitude(inputDirection, 1f);
                    rectTransform.position = inputStartPosition;
                }

                MoveElementParent();
                SelectMenuElement(CalculateAngle());
            }
        }

        private void MoveElementParent()
        {
            if (moveElementParent)
                elementParent.localPosition = inputDirection * elementParentMovementStrength;
        }

        private float CalculateAngle()
        {
            // Vector3.Angle gives 0 to 180 from elementParent.up; directions right of up are
            // mapped to 180 to 360, so angles grow counterclockwise: straight left stays 90 while
            // straight right goes from 90 to 270.
            float angle = Vector3.Angle(inputDirection, elementParent.up);
            if (Vector3.Dot(-elementParent.right, inputDirection) < 0)
                angle = 180f + (180f - angle);

            return angle;
        }

        private void SelectMenuElement(float angle)
        {
            // Keeps the current highlight while the angle stays in its segment, so the first-match
            // scan below does not move it.
            if (lastIndex != nonSelectedIndex && IsElementSelected(lastIndex, angle) == true)
            {
                return;
            }

            for(int i = 0; i < radialMenuElements.Count; i++)
            {
                if (IsElementSelected(i, angle) == true && i != lastIndex)
                {
                    SelectNewElement(i);
                    return;
                }
            }

            // Without deselectWhenNoInput, letting the stick fall back into the dead zone keeps
            // the last highlight, and that element is what a release sends.
            if (deselectWhenNoInput && lastIndex != nonSelectedIndex)
            {
                SelectNewElement(nonSelectedIndex);
            }
        }

        private void SelectNewElement(int newIndex)
        {
            if (lastIndex != nonSelectedIndex)
                ToggleMenuElement(lastIndex, false);

            if (newIndex != nonSelectedIndex)
                ToggleMenuElement(newIndex, true);

            lastIndex = newIndex;
        }

        private void ToggleMenuElement(int index, bool value)
        {
            // Skips -1 and any other out-of-range index, so callers can pass lastIndex unchecked.
            if (index < 0 || index >= radialMenuElements.Count)
                return;

            radialMenuElements[index].Select(value);

            if (value)
            {
                FMODUnity.RuntimeManager.PlayOneShot(hoverSelectSnd);
            }
        }

        public Transform GetFollowTransform() => followTransform;

        public Players GetOwner() => owner;
    }
}
