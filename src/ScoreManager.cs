using System;
using System.Collections.Generic;
using UnityEngine;


public class ScoreManager : MonoBehaviour
{
    /// <summary>
    /// One reset value per player slot. Awake fills four zeros, and HardResetScores indexes slots 0
    /// to 3.
    /// </summary>
    private List<int> scoreToResetTo = new List<int>();

    [Header("Score Variables")]
    [SerializeField] private IntVariable maxScore;

    [Header("Tanks")]
    [SerializeField] private TankPropertiesList tanks;

    [SerializeField] private ScoreList scores;

    public Action OnMaxScoreReached;
    public Action<Players> OnNewScoreSet;
    public bool MaxScoreReached { get; set; }
    private bool scoreBeenSetThisRound = false;
    private Action<Theme, string> OnLevelFinishedLoading;

    #region ScoreLists: Resetting
    public List<int> ScoreToResetTo
    {
        get { return scoreToResetTo; }
        set
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            {
                Debug.Log("<color=red>ResetScore</color>, HostmigrationOngoing: " + Network_HostMigration.hostMigrationOngoing);
            }
            scoreToResetTo = value;   
        }
    }

    void Awake()
    {
        // Slots must exist before ResetScores passes this list on.
        for (int i = 0; i < 4; i++)
        {
            scoreToResetTo.Add(0);
        }

        ResetScores();
    }
    #endregion

    private void OnEnable()
    {
        if( OnLevelFinishedLoading == null )
        {
            // The lambda is cached once, so the same delegate can be removed in OnDisable.
            OnLevelFinishedLoading = ( Theme theme, string level ) => LevelLoaded();
        }
        LevelManager.OnLevelFinishLoading += OnLevelFinishedLoading;
    }

    private void OnDisable()
    {
        LevelManager.OnLevelFinishLoading -= OnLevelFinishedLoading;
    }

    #region ResetScores
    /// <summary>
    /// Hard reset the scores to 0 from values of ScoreToResetTo. This way the score boards
    /// will be hidden after a reset BUT we also have a fallback for the latest set score to be
    /// set to 0 if level has been changed (and basically lost connection) since last while
    /// we've been showing the scores.
    /// </summary>
    public void HardResetScores()
    {
        for (int i = 0; i < 4; i++)
        {
            scoreToResetTo[i] = 0;
        }
        ResetScores();
    }

    public void ResetScores()
    {
        scores.ResetAllScores(scoreToResetTo);
        MaxScoreReached = false;
    }

    public void ResetScore(Players playerID)
    {
        // While host migration is ongoing, single resets are ignored.
        if(Network_HostMigration.hostMigrationOngoing)
        {
            return;
        }
        scores.ResetScore(playerID);
    }
    #endregion

    /// <summary>
    /// One tank left gives that player a point. No tanks alive is recorded as a round for NONE. Any
    /// other count gives nothing.
    /// </summary>
    public void GivePoints()
    {
        // If a player was alive at the end of the round, she/he wins.
        // Otherwise, no score is given.
        TankPropertiesContent winningPlayer;
        if (tanks.OneTankRemaining(out winningPlayer))
        {
            IncreasePlayerScore(winningPlayer.Player);
        }
        else if(tanks.NumberOfTanksAlive() == 0)
        {
            IncreasePlayerScore(Players.NONE);
        }
    }

    private void LevelLoaded()
    {
        scoreBeenSetThisRound = false;
    }

    public void IncreasePlayerScores( Players winningPlayer, int[] updatedScores )
    {
        scores.SetScore( winningPlayer, updatedScores );
        OnNewScoreSet?.Invoke( winningPlayer );
        scoreBeenSetThisRound = true;
    }

    /// <summary>
    /// Checks if score is at max score. If not, gives a point to player and if the player
    /// then has max score the OnMaxScore event is trigger
    /// </summary>
    /// <param name="playerID"></param>
    public void IncreasePlayerScore(Players playerID)
    {
        // Only one score is counted per round. The flag is cleared again when a level finishes
        // loading.
        if(scoreBeenSetThisRound)
        {
            return;
        }

        if ( playerID == Players.NONE )
        {
            // A draw adds 0 points but still sends OnNewScoreSet, so the boards update.
            scores.IncreaseScore( Players.NONE, 0 );
            OnNewScoreSet?.Invoke( playerID );
            scoreBeenSetThisRound = true;
            return;
        }
        scoreBeenSetThisRound = true;

        // The score is capped at maxScore. Once there, a further win keeps it equal, so the
        // max-score event and the final save run again.
        if ( scores.GetPlayerScore(playerID) < maxScore.Variable )
        {
            scores.IncreaseScore( playerID, 1 );
        }

        if( scores.GetPlayerScore(playerID) == maxScore.Variable )
        {
            OnMaxScoreReached?.Invoke();
            MaxScoreReached = true;
            SaveFinalScore();
        }

        OnNewScoreSet?.Invoke( playerID );
    }

    public void SaveFinalScore()
    {
        ScoreRecord newScoreRecord = new ScoreRecord();
        // The record is rebuilt from all tanks in the list, not only the winner.
        foreach( var tank in tanks.Variable )
        {
            newScoreRecord.Add( tank.Player, tank.Nickname, scores.GetPlayerScore( tank.Player ) );
        }
        scores.FinalScoreRecord = newScoreRecord;
    }

    public ScoreList GetScores()
    {
        return scores;
    }
}
