using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the ScoreUI panels, one per player in Players order. A panel is set up when its player's
/// tank joins, and every joined player's panel counts up when a round's point is given.
/// </summary>
public class ScoreContainer : MonoBehaviour
{
    [SerializeField] private List<ScoreUI> scorePanels = new List<ScoreUI>();
    [SerializeField] private TankPropertiesList tanks;
    [SerializeField] private ScoreList scoreList;

    private bool showingScore;

    private void OnEnable()
    {
        tanks.OnTankAdded += OnTankAdded;
        scoreList.OnScoreUpdated += OnScoreUpdated;
    }

    private void OnDisable()
    {
        tanks.OnTankAdded -= OnTankAdded;
        scoreList.OnScoreUpdated -= OnScoreUpdated;
    }

    private void OnTankAdded(TankPropertiesContent tank)
    {
        scorePanels[(int)tank.Player].Initialize(tank);
    }

    private void OnScoreUpdated(Players winner)
    {
        foreach (TankPropertiesContent tank in tanks.Variable)
        {
            scorePanels[(int)tank.Player].ScoreIncreased();
        }
    }

    /// <summary>
    /// Shows the joined players' scores, or hides them if shown.
    /// </summary>
    public void DebugShowScore()
    {
        showingScore = !showingScore;

        foreach (TankPropertiesContent tank in tanks.Variable)
        {
            if (showingScore)
                scorePanels[(int)tank.Player].ShowUI();
            else
                scorePanels[(int)tank.Player].HideUI();
        }
    }
}
