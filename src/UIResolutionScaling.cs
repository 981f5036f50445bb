/*
 * Copies the resolutions the display reports into two lists in Start: one as width and height
 * vectors, one as the Resolution values themselves.
 */
using UnityEngine;
using Bolt;

/// <summary>
/// Samler skjermoppløsningene som er tilgjengelige.
/// </summary>
public class UIResolutionScaling : MonoBehaviour
{
    [Header("Resolution vs Scale Factor"), SerializeField]
    private System.Collections.Generic.List<Vector2> resolutions;
    private System.Collections.Generic.List<Resolution> screenResolutions;
    private void Start()
    {
        // Replaces the list assigned in the Inspector, so any entries set there are discarded.
        resolutions = new System.Collections.Generic.List<Vector2>();
        screenResolutions = new System.Collections.Generic.List<Resolution>();

        foreach (Resolution res in Screen.resolutions)
        {
            resolutions.Add(new Vector2(res.width, res.height));
            screenResolutions.Add(res);
        }
    }
}
