/*
 * Plays the child InfoPanelElements one after another on a fading CanvasGroup and raises
 * OnSequenceDone after the last one. Start collects the children and shows the first one. Update
 * advances a timer for each element and fades it in over the first fadeDuration seconds and out
 * over the last. It moves on when the timer reaches the element's VisibleDuration or the player
 * presses Space or the general action button. MoveNext hides the current element, then either
 * shows the next one or ends the sequence.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class InfoPanelStepByStep : MonoBehaviour
{
    [SerializeField]
    private float fadeDuration = 0.5f;
    [SerializeField]
    private List<InfoPanelElement> elements = new List<InfoPanelElement>();

    private CanvasGroup canvasGroup;
    private float timer;
    private float currentDuration;
    private int currentElementIndex;
    private bool active = true;

    [SerializeField]
    private GameObject rotatingCog;

    private Player rewiredPlayer;
    public Action OnSequenceDone;

    private void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;

        // Children are appended after any entries set in the inspector, so indices count those
        // first; a child without InfoPanelElement adds a null entry.
        foreach (Transform t in transform)
        {
            elements.Add(t.GetComponent<InfoPanelElement>());
            t.gameObject.SetActive(false);
        }

        rewiredPlayer = ReInput.players.GetPlayer(0);
        // Shows element 0 straight away, so the list must hold at least one element here.
        SelectNextElement();
    }

    private void Update()
    {
        if ( !active)
            return;

        if (Input.GetKeyDown(KeyCode.Space) || rewiredPlayer.GetButtonDown(RewiredInputStrings.generalAction))
        {
            MoveNext();
        }

        // Clamping lets the timer land exactly on currentDuration, which the equality check below
        // relies on to advance.
        timer = Mathf.Min(timer + Time.deltaTime, currentDuration);

        // Fade in / out
        if (timer <= currentDuration)
        {
            float a = canvasGroup.alpha;
            // With fadeDuration 0.5 and a 3 second element: timer 0.25 gives alpha 0.5, timer 1.5
            // leaves alpha as it is, and timer 2.75 gives 1 - (2.75 - 2.5) / 0.5 = 0.5.
            if (timer <= fadeDuration)
            {
                a = timer / fadeDuration;
            }
            else if (timer >= currentDuration - fadeDuration)
            {
                a = 1-(timer - (currentDuration - fadeDuration)) / fadeDuration;
            }

            canvasGroup.alpha = a;
        }

        if (timer == currentDuration)
        {
            MoveNext();
        }
    }

    private void MoveNext()
    {
        // Resetting the timer restarts the fade-in for the next element.
        timer = 0;
        ElementSetActive(currentElementIndex, false);
        currentElementIndex++;

        if (currentElementIndex < elements.Count)
        {
            SelectNextElement();
        }
        else
        {
            // Clearing active stops Update, so OnSequenceDone is raised once.
            active = false;
            OnSequenceDone?.Invoke();
        }
    }

    private void SelectNextElement()
    {
        currentDuration = elements[currentElementIndex].VisibleDuration;
        ElementSetActive(currentElementIndex, true);
    }

    private void ElementSetActive(int index, bool value)
    {
        elements[index].gameObject.SetActive(value);
    }
}
