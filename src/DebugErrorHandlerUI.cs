/*
 * Shows error messages as spawned prefab children with their text set, then removes them oldest
 * first. Each AddError resets a six-second counter. Each time the counter elapses, Update destroys
 * the oldest entry, or hides the background Image if none are left.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugErrorHandlerUI : MonoBehaviour
{
    public GameObject errorPrefab;
    private List<GameObject> activeErrors = new List<GameObject>();

    private float timer = 6.0f;
    private float count;

    private void Start()
    {
        GetComponent<Image>().enabled = false;
    }

    private void Update() {
        count += Time.deltaTime;
        if (count >= timer) {
            if (activeErrors.Count > 0) {
                GetComponent<Image>().enabled = true;
                var error = activeErrors[0];
                activeErrors.RemoveAt(0);
                Destroy(error);
            } else {
                GetComponent<Image>().enabled = false;
            }

            count = 0;
        }
    }

    public void AddError (string errorText) {
        // Resetting the counter means a steady stream of errors keeps even the oldest one visible
        // until six quiet seconds pass.
        count = 0f;
        GetComponent<Image>().enabled = true;
        activeErrors.Add(Instantiate(errorPrefab, transform));
        activeErrors[activeErrors.Count-1].GetComponent<Text>().text = errorText;
    }
}
