/*
 * Holds how many seconds one info panel element stays shown in the step-by-step sequence.
 */
using UnityEngine;

public class InfoPanelElement : MonoBehaviour
{
    [SerializeField]
    private float visibleDuration;

    public float VisibleDuration
    {
        get
        {
            return visibleDuration;
        }
    }
}
