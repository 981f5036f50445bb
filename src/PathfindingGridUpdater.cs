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
        // The handler is never unsubscribed, so a destroyed instance stays subscribed to the
        // static event.
        LevelManager.OnLevelFinishLoading += UpdateGrid;
    }

    private void UpdateGrid(Theme currentTheme, string currentLevel)
    {
        // Scanning with null rescans all graphs.
        astarPath.Scan(null);
    }
}
