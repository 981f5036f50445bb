/*
 * Scorch-mark load test. Start spawns 100 inactive painter instances at random ground points. Up
 * and Down set how many to show, from 0 to 100, and Space turns that many on. The next Space turns
 * off the count that was turned on, even if it was changed in between.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScorcmarkPerformanceTest : MonoBehaviour
{
    [SerializeField] private GameObject scorchmarkPainterPrefab;
    [SerializeField] private Text countText;
    private List<GameObject> scorchMarks = new List<GameObject>();
    private int currentActive = 5;
    private int activatedOnLastTrigger;

    private Vector3 currentRotation;
    private bool active = false;

    void Start()
    {
        for (int i = 0; i < 100; i++)
        {
            // insideUnitSphere times 20 with y zeroed gives points in a disc of radius 20 at world
            // height 0, denser toward the middle.
            Vector3 randomPoint = Random.insideUnitSphere * 20;
            randomPoint.y = 0;
            var scorchMark = Instantiate(scorchmarkPainterPrefab, randomPoint, Quaternion.identity, transform);

            scorchMarks.Add(scorchMark);
            scorchMark.SetActive(false);
        }

        countText.text = currentActive.ToString();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            UpdateActive(1);
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            UpdateActive(-1);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            active = !active;

            if (active)
            {
                // Storing this count lets the off toggle reach the same first instances that were
                // switched on.
                activatedOnLastTrigger = currentActive;
                ToggleScorchmarks(currentActive, true);
            }
            else
            {
                ToggleScorchmarks(activatedOnLastTrigger, false);
            }
        }
    }

    private void ToggleScorchmarks(int max, bool toggle)
    {
        for (int i = 0; i < max; i++)
        {
            scorchMarks[i].gameObject.SetActive(toggle);
        }
    }

    private void UpdateActive(int increment)
    {
        // Clamped to the pool size of 100, so ToggleScorchmarks stays inside the list.
        currentActive = Mathf.Clamp(currentActive + increment, 0, 100);
        countText.text = currentActive.ToString();
    }
}
