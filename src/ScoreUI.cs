/*
 * Shows one player's score on a canvas, tinted with the silhouette color of that player's
 * material, and animates a change from the stored old score to the current one. Initialize sets
 * the owner, colors and nickname and leaves the texts hidden. ScoreIncreased starts a coroutine
 * that first shows the old value, then swaps in the new one after a delay with a scale pop and a
 * sound. Update then eases the scale back.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreUI : MonoBehaviour
{
    [SerializeField]
    private Players owner;
    [SerializeField]
    private ScoreList scoreList;
    [SerializeField]
    private IntVariable maxScore;
    [SerializeField]
    private Material playerMaterial;
    /// <summary>
    /// Local copy of the previous score. ShowScore refreshes it from scoreList.OldScores, and
    /// ResetScore refreshes it from the current score.
    /// </summary>
    private int oldScore;

    public int OldScore { get { return oldScore; } }
    public Players Owner { get { return owner; } }

    [SerializeField]
    private TextMeshProUGUI scoreText;
    [SerializeField]
    private TextMeshProUGUI ownerText;

    private float shakeStrength = 10;

    [Header("Audio")]
    [EventRef]
    [SerializeField]
    private string textChangeSound;
    private StudioEventEmitter audioSource;

    private Vector3 initialPosition;
    private float percentTowardsGoal;
    private bool active;
    private Vector3 initialScale;
    
    void Awake()
    {
        // Cached before any pop changes the scale, so Update has a resting size to ease back to.
        initialPosition = scoreText.rectTransform.localPosition;
        initialScale = scoreText.rectTransform.localScale;
        audioSource = GetComponent<StudioEventEmitter>();
    }

    public void Initialize(TankPropertiesContent tank)
    {
        owner = tank.Player;
        playerMaterial = tank.PlayerMaterial;

        var color = playerMaterial.GetColor("_SilhouetteColor");
        scoreText.color = color;
        ownerText.text = tank.Nickname;
        ownerText.color = color;

        oldScore = 0;
        active = true;

        // The texts stay disabled until ShowUI is called.
        HideUI();
    }

    // Update is called once per frame
    void Update()
    {
        if (active)
        {
            Vector3 shake = Random.insideUnitSphere * shakeStrength;
            shake.z = 0;
            shake *= percentTowardsGoal;
            // Each frame closes a deltaTime*3 share of the remaining gap to initialScale, so the
            // 2x pop set in ShowScore shrinks back within a fraction of a second.
            scoreText.rectTransform.localScale = Vector3.Lerp(scoreText.rectTransform.localScale, initialScale, Time.deltaTime * 3);
        }
    }

    IEnumerator ShowScore(float switchDelay)
    {
        // Both lists are indexed by the owner cast to int.
        int score = scoreList.Variable[(int) owner];
        oldScore = scoreList.OldScores[(int)owner];

        UpdateText(oldScore);

        ShowUI();

        yield return new WaitForSeconds(switchDelay);

        // Only a changed score gets the pop, the sound and the pitch, but the new text is written
        // either way.
        if (oldScore != score)
        {
            scoreText.transform.localScale = Vector3.one * 2;
            percentTowardsGoal = (float)score / (float)maxScore.Variable;
            audioSource.Play();
            // Pitch rises with progress: a score of 3 against a max of 5 gives 0.6 and a pitch of
            // 1.6, and any score at or past the max is capped at 2.
            audioSource.EventInstance.setPitch(Mathf.Min(2f, percentTowardsGoal + 1));
        }

        UpdateText(score);
    }

    public void ShowUI(bool updateOldScore = false)
    {
        // Passing true clears the stored old scores before the text is read from them.
        if (updateOldScore)
        {
            scoreList.ResetOldScores();
        }

        GetComponent<CanvasGroup>().alpha = 1;
        var color = playerMaterial.GetColor("_SilhouetteColor");
        scoreText.color = color;
        scoreText.enabled = true;
        ownerText.enabled = true;
        ownerText.color = color;

        UpdateText(scoreList.OldScores[(int) owner]);
    }

    public void HideUI()
    {
        scoreText.enabled = false;
        ownerText.enabled = false;
    }

    public void UpdateText(int score)
    {
        scoreText.text = score.ToString();
    }

    public void ScoreIncreased()
    {
        if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            Debug.Log("<color=magenta>Score increased for </color>" + owner);

        // For 0.7 seconds the old value stays visible before it switches.
        StartCoroutine(ShowScore(0.7f));
    }
    
    public void ResetScore()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.SCORE))
            Debug.Log("Reset Old Score");
        // Only the local field changes here, and scoreList.OldScores is left as it is.
        oldScore = scoreList.Variable[(int) owner];
    }
}
