using System;
using UnityEngine;

/// <summary>
/// Level crossing over the railway: it closes while a train is inside its trigger zone and opens
/// again once the last train has left. Warning signs listen to OnClose and OnOpen.
/// </summary>
public class TrainCrossing : MonoBehaviour
{
    public Action OnOpen;
    public Action OnClose;

    private int trainsInside;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(TagsAndLayersUtil.train))
        {
            return;
        }

        trainsInside++;
        if (trainsInside == 1)
        {
            OnClose?.Invoke();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(TagsAndLayersUtil.train) || trainsInside == 0)
        {
            return;
        }

        trainsInside--;
        if (trainsInside == 0)
        {
            OnOpen?.Invoke();
        }
    }
}
