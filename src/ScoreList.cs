/*
 * Keeps one score per player, indexed by the Players value cast to int, with a copy of the
 * previous scores and the last round's winner. SetScore and IncreaseScore first copy the current
 * scores into OldScores, so OldScores holds the values from before the latest change;
 * ResetAllScores replaces the scores and makes OldScores equal to them. GetCurrentLeader and
 * GetScoreDifference scan the list for a single leader and the gap to the next score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "Score List", menuName = "Scriptable Object/Special/Score List", order = 1)]
public class ScoreList : ScriptableObject
{
    [SerializeField]
    private List<int> variable = new List<int>();
    private List<int> oldScores = new List<int>();
    public Action<Players> OnScoreUpdated;
    public Action OnScoreReset;
    public Action<Players, int> OnScoreSet;
    private Players lastRoundsWinner = Players.NONE;
    public ScoreRecord FinalScoreRecord { get; set; } = new ScoreRecord();

    public List<int> Variable
    {
        get
        {
            return variable;
        }
        set
        {
            variable = value;
        }
    }

    public List<int> OldScores
    {
        get
        {
            return oldScores;
        }
    }

    public void InitializeScores(int[] scores)
    {
        variable = new List<int>(scores);
    }

    /// <summary>
    /// Writes updatedScores[i] to player i and raises OnScoreSet for each; the list must already
    /// hold at least that many entries, as from InitializeScores, because indexing does not grow
    /// it.
    /// </summary>
    public void SetScore(Players winningPlayer, int[] updatedScores)
    {
        ResetOldScores();
        for (int i = 0; i < updatedScores.Length; i++)
        {
            Players player = (Players)i;
            int score = updatedScores[i];
            variable[(int)player] = score;
            OnScoreSet?.Invoke(player, score);
        }
        lastRoundsWinner = winningPlayer;
    }

    public void IncreaseScore(Players player, int increaseAmount)
    {
        ResetOldScores();
        // For Players.NONE nothing is added, but NONE is still recorded as the last winner and
        // OnScoreUpdated still fires.
        if (player != Players.NONE)
        {
            variable[(int)player] += increaseAmount;
        }
        lastRoundsWinner = player;
        OnScoreUpdated?.Invoke(player);
    }

    public void ResetAllScores(List<int> resetTo)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
        {
            Debug.Log("*** Reset all scores");
            foreach (int i in resetTo)
            {
                Debug.Log(i);
            }
        }

        // Copies the passed list, then copies it into OldScores, so old and current scores
        // match afterwards.
        variable = new List<int>(resetTo);
        lastRoundsWinner = Players.NONE;
        ResetOldScores();
        OnScoreReset?.Invoke();
    }

    public void ResetOldScores()
    {
        oldScores.Clear();
        oldScores.AddRange(variable);
    }

    public void ResetScore(Players playerID)
    {
        variable[(int)playerID] = 0;
    }

    public int GetPlayerScore(Players player)
    {
        return variable[(int)player];
    }

    public int GetPlayerScore(int player)
    {
        return variable[player];
    }

    public Players GetLastRoundsWinner()
    {
        return lastRoundsWinner;
    }

    /// <summary>
    /// Counts scores equal to the best so far and resets the count when a higher one appears; any
    /// tie at the top gives Players.NONE, including all zeros, since the scan starts from 0. For
    /// [3, 5, 5] the result is NONE, for [0, 0, 4] it is player 2.
    /// </summary>
    public Players GetCurrentLeader()
    {
        int score = 0;
        int id = 0;
        int playerLeaded = 0;
        for (int i = 0; i < variable.Count; i++)
        {
            if (variable[i] > score)
            {
                score = variable[i];
                id = i;
                playerLeaded = 0;
            }
            else if (variable[i] == score)
            {
                playerLeaded++;
            }
        }
        if (playerLeaded != 0)
        {
            return Players.NONE;
        }
        else
        {
            return (Players)id;
        }
    }

    /// <summary>
    /// Gap between the top score and the nearest one at or below it, in one pass: a new maximum
    /// sets diff to its lead over the old one, and a lower score can only shrink diff. For [3, 1,
    /// 5] diff goes 3, 2, then 5 − 3 = 2; a tie at the top gives 0, and a single entry returns its
    /// own score.
    /// </summary>
    public int GetScoreDifference()
    {
        int diff = 0;
        int max = 0;
        for (int i = 0; i < variable.Count; i++)
        {
            if (variable[i] > max)
            {
                diff = variable[i] - max;
                max = variable[i];
            }
            else if (variable[i] <= max)
            {
                int tDiff = max - variable[i];
                if (tDiff < diff)
                {
                    diff = tDiff;
                }
            }
        }
        return diff;
    }
}
