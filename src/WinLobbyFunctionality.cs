/*
 * Builds one score board per player from the final score record each time it is enabled, and
 * destroys them all when disabled. The boards are spread on a centered horizontal line, and the
 * winner gets confetti, a victory sound and its board's own celebration. The controls stay hidden
 * until a score board raises its faded-out event. The record must list each player only once,
 * since the boards are keyed by player.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

/// <summary>
/// Shows final score of previous game
/// </summary>
public class WinLobbyFunctionality : MonoBehaviour
{
    [Header("Tanks")]
    [SerializeField]
    private TankPropertiesList tanks;

    [Header("Player scores")]
    [SerializeField]
    private ScoreList playerScores;
    [SerializeField]
    private ScoreBoard scoreBoardPrefab;
    [SerializeField]
    private Transform scoreBoardsParent;
    [SerializeField]
    private IntVariable maxScore;

    [Header("Score Board")]
    [SerializeField]
    private float scoreSpacing = 6;

    /// <summary>
    /// Each player maps to the board made for them. The map is cleared in RemoveScoreBoards so the
    /// next enable starts empty.
    /// </summary>
    private Dictionary<Players, ScoreBoard> scoreBoards = new Dictionary<Players, ScoreBoard>();

    [Header("Confetti")]
    [SerializeField]
    private List<ParticleSystem> confetti = new List<ParticleSystem>();

    [Header("Controlls")]
    [SerializeField]
    private GameObject controlls;

    [Header("Audio")]
    [EventRef]
    [SerializeField]
    private string victorySound;

    private void OnEnable()
    {
        AddScoreBoards();
        // The controls are hidden here and only shown again by FadeInControlls when a board's
        // score has faded out.
        ScoreBoard.OnScoreFadedOut += FadeInControlls;
        controlls.SetActive(false);
    }

    private void OnDisable()
    {
        ScoreBoard.OnScoreFadedOut -= FadeInControlls;
        RemoveScoreBoards();
    }

    private void AddScoreBoards()
    {
        // The winner stays NONE unless some score reaches maxScore. If several do, the last one in
        // the record wins.
        Players winner = Players.NONE;
        foreach (ScoreRecord.Score score in playerScores.FinalScoreRecord.GetScores())
        {
            if (ActivateAndCheckMaxScoreReached(score.playerID, score.nickname, score.score))
            {
                winner = score.playerID;
            }
        }

        OrganizeScoreBoards(scoreBoards.Count);
        Celebrate(confetti, winner);
    }

    private bool ActivateAndCheckMaxScoreReached(Players player, string nickname, int score)
    {
        int index = (int)player;

        ScoreBoard scoreBoard = Instantiate(scoreBoardPrefab, scoreBoardsParent);
        // The sibling order under the parent follows the player's enum value, not the order of the
        // record.
        scoreBoard.transform.SetSiblingIndex(index);

        TankPropertiesContent tank = tanks.GetTank(player);
        if (tank != null)
        {
            // Without a tank for this player, the board keeps the prefab's material.
            scoreBoard.SetMaterial(tank.PlayerMaterial);
        }
        scoreBoard.InitScoreBoard(player, score);
        scoreBoard.SetOwner(player);
        scoreBoard.Initialize(nickname);
        // Dictionary.Add throws if the same player appears twice in the record.
        scoreBoards.Add(player, scoreBoard);
       
        if(score >= maxScore.Variable)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Resets and removes score boards
    /// </summary>
    private void RemoveScoreBoards()
    {
        foreach(KeyValuePair<Players, ScoreBoard> scoreBoard in scoreBoards)
        {            
            Destroy(scoreBoard.Value.gameObject);
        }
        scoreBoards.Clear();
    }

    /// <summary>
    /// Spreads out the score boards in a horizontal line so that they
    /// are placed with equal distance between them
    /// </summary>
    /// <param name="playerCount"></param>
    private void OrganizeScoreBoards(int playerCount)
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
        {
            Debug.Log("LobbyBehaviour -> OrganizeScoreBoards");
        }

        // This centers the row on x=0. With spacing 6 and three boards, the first sits at -6, and
        // the boards land at -6, 0 and 6.
        float firstScoreBoardX = scoreSpacing / 2 * (playerCount - 1) * -1f;
        Vector3 loc = new Vector3(firstScoreBoardX, 0.05f, 0);

        try
        {
            foreach (ScoreRecord.Score score in playerScores.FinalScoreRecord.GetScores())
            {
                // Boards are placed left to right in record order, each one spacing further along
                // x.
                scoreBoards[score.playerID].transform.localPosition = loc;
                loc.x += scoreSpacing;
            }
        }
        catch(System.ArgumentOutOfRangeException)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GAMEMANAGER))
            {
                Debug.LogError("Argument out of Range when organizing score board");
                Debug.LogError("Scoreboard count: " + playerCount + " / Tank count: " + tanks.Variable.Count);
            }
        }

    }

    private void Celebrate(List<ParticleSystem> confetties, Players winner)
    {
        ScoreBoard winnerScoreBoard = null;
        // This lookup fails when no one reached maxScore, so with no winner there is no confetti
        // or sound.
        if (scoreBoards.TryGetValue(winner, out winnerScoreBoard))
        {
            foreach (ParticleSystem confetti in confetties)
            {
                // Each confetti system keeps its own height and depth and is only moved sideways
                // to line up with the winner's board.
                confetti.transform.position = new Vector3(winnerScoreBoard.transform.position.x, confetti.transform.position.y, confetti.transform.position.z);
                confetti.Play();
            }

            RuntimeManager.PlayOneShot(victorySound);

            winnerScoreBoard.Celebrate();
        }
    }

    private void FadeInControlls()
    {
        controlls.SetActive(true);
    }
}
