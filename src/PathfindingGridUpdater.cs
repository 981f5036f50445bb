using UnityEngine;
using Pathfinding;

/// <summary>
/// Rescans the A* graph each time a level finishes loading.
/// </summary>
[RequireComponent(typeof(AstarPath))]
public class PathfindingGridUpdater : MonoBehaviour
{
    private AstarPath astarPath;

    private void Start()
    {
        astarPath = GetComponent<AstarPath>();
        // The handler is unsubscribed in OnDestroy, so a destroyed instance does not stay
        // subscribed to the static event.
        LevelManager.OnLevelFinishLoading += UpdateGrid;
    }

    private void OnDestroy()
    {
        LevelManager.OnLevelFinishLoading -= UpdateGrid;
    }

    private void UpdateGrid(Theme currentTheme, string currentLevel)
    {
        // Scanning with null rescans all graphs.
        astarPath.Scan(null);
    }
}
