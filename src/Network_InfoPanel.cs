/*
 * Shows one player's name, score and health bar. The green fill jumps to the new health at once,
 * while a red fill trails behind it. Each health change becomes a from/to pair: the first becomes
 * the active change and later ones wait in a queue. UpdateHealth must be called every frame,
 * because it also drives UpdateRedHealthImage. That method waits redHealthDelay, lerps the red
 * fill over redHealthChangeDuration, then moves on to the next queued change.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Network_InfoPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI playerText;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private Image healthGreenImage;
    [SerializeField] private Image healthRedImage;

    private float redHealthDelay = .2f;
    private float redHealthChangeDuration = .2f;
    private float lastHealth = 0;
    private float lastRedFillAmount = 0;
    private float timer = 0;
    private float redHealthChangeTimer = 0;
    Queue<HealthChange> healthChanges = new Queue<HealthChange>();
    HealthChange lastHealthChange = null;
    bool playerIsDead = false;

    /// <summary>
    /// Holds one pending red-bar animation step: the fill values before and after a single health
    /// change.
    /// </summary>
    private class HealthChange
    {
        public float lastHealth, newHealth;

        public HealthChange(float lastHealth, float newHealth)
        {
            this.lastHealth = lastHealth;
            this.newHealth = newHealth;
        }
    }

    private void Start()
    {
        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
        {
            if (playerText == null)
            {
                Debug.LogError("playerText of Network_InfoPanel hasn't been assigned");
            }

            if (scoreText == null)
            {
                Debug.LogError("scoreText of Network_InfoPanel hasn't been assigned");
            }

            if (healthGreenImage == null)
            {
                Debug.LogError("healthGreenImage of Network_InfoPanel hasn't been assigned");
            }

            if (healthRedImage == null)
            {
                Debug.LogError("healthRedImage of Network_InfoPanel hasn't been assigned");
            }
        }
    }

    public void Initialize(Color playerColor, string player, int score, float clampedHealth)
    {
        playerText.color = playerColor;
        playerText.text = player;
        scoreText.text = score.ToString();

        lastHealth = clampedHealth;
        healthGreenImage.fillAmount = clampedHealth;
        // The red fill starts equal to the green fill, so no trailing segment shows after
        // initialization.
        healthRedImage.fillAmount = healthGreenImage.fillAmount;
        lastRedFillAmount = healthRedImage.fillAmount;
    }

    public void UpdateHealth(float clampedHealth)
    {
        // Once health reaches exactly zero, later values are ignored, but the red bar still
        // finishes its pending animations.
        if (!playerIsDead)
        {
            if (clampedHealth != lastHealth)
            {
                HealthChange healthChange = new HealthChange(lastHealth, clampedHealth);
                lastHealth = clampedHealth;
                // Example: a drop from 1 to 0.8 becomes the active change. If health then falls to
                // 0.5 before that change finishes, 0.8 to 0.5 is queued and plays afterwards.
                if (lastHealthChange == null)
                {
                    lastHealthChange = healthChange;
                }
                else
                {
                    healthChanges.Enqueue(healthChange);
                }
                healthGreenImage.fillAmount = clampedHealth;
                if (clampedHealth == 0)
                {
                    playerIsDead = true;
                }
            }
        }
        UpdateRedHealthImage();
    }

    private void UpdateRedHealthImage()
    {
        if (lastHealthChange != null)
        {
            timer = Mathf.Min(timer + Time.deltaTime, redHealthDelay);
            // The delay applies only before the first change in a chain. timer stays at
            // redHealthDelay while queued changes play and resets to zero only when the queue
            // empties. With the defaults, a change waits 0.2 s, then the red fill moves for 0.2 s
            // and reaches t = 1 once redHealthChangeTimer is clamped at 0.2.
            if (timer == redHealthDelay)
            {
                redHealthChangeTimer = Mathf.Min(redHealthChangeTimer + Time.deltaTime, redHealthChangeDuration);
                float t = redHealthChangeTimer / redHealthChangeDuration;
                healthRedImage.fillAmount = Mathf.Lerp(lastHealthChange.lastHealth, lastHealthChange.newHealth, t);
                if (redHealthChangeTimer == redHealthChangeDuration)
                {
                    if (healthChanges.Count > 0)
                    {
                        lastHealthChange = healthChanges.Dequeue();
                    }
                    else
                    {
                        lastHealthChange = null;
                        timer = 0;
                    }
                    redHealthChangeTimer = 0;
                }
            }
        }
    }

    public void UpdateScore(int score)
    {
        scoreText.text = score.ToString();
    }

    public void UpdateColor(Color color)
    {
        playerText.color = color;
    }
}
