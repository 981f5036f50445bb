using System.Collections.Generic;

/// <summary>
/// Custom class, does not use monobehaviour, to store score for a round
/// </summary>
public class ScoreRecord
{
    public struct Score
    {
        public int score;
        public string nickname;
        public Players playerID;

        public Score( Players playerID, string nickname, int score )
        {
            this.playerID = playerID;
            this.nickname = nickname;
            this.score = score;
        }
    }

    private List<Score> scoreList = new List<Score>();

    /// <summary>
    /// Clears list to be used again
    /// </summary>
    public void Clear()
    {
        scoreList.Clear();
    }

    /// <summary>
    /// Adds score to the list
    /// </summary>
    /// <param name="player"></param>
    /// <param name="nickname"></param>
    /// <param name="score"></param>
    public void Add( Players player, string nickname, int score )
    {
        scoreList.Add( new Score( player, nickname, score ) );
    }

    public List<Score> GetScores()
    {
        // This returns the live list, so callers that change it change the record.
        return scoreList;
    }
}
