using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Component that controls the ScoreBoard visuals that represent the ammount of victories and which player it's
/// ascociated to
/// </summary>
public class ScoreBoard : MonoBehaviour
{
    [Header("Celebration particles")]
    [SerializeField] private List<ParticleSystem> particles = new List<ParticleSystem>();
    [SerializeField] private TankPropertiesList tanks;

    #region Player

    [Header("Player")]
    [SerializeField] private Players owner;
    [SerializeField] private TMP_Text playerText;
    [SerializeField] private Material playerMaterial;

    #endregion

    #region Score

    [Header("Score")]
    [SerializeField] private TMP_Text scoreText;
    [SerializeField] private ColorChangeListener scoreBoardLightParticle;

    #endregion

    #region WinningCrown

    [Header("Winning crown")]
    [SerializeField] private GameObject crown;
    private SpriteRenderer crownSprite;

    #endregion

    #region Lighting

    /// <summary>
    /// Fading starts once timer exceeds fadeOut, which is 10 s. Alpha then drops by 1 per second,
    /// so an original alpha of 1 takes 1 s to reach 0.
    /// </summary>
    private ParticleSystem[] lightParticles;
    private float timer;
    private float colorAlpha = 1f;
    private float originalAlpha = 1.0f;
    private bool fadedOut = false;
    private float fadeOut = 10.0f;

    #endregion

    #region Events

    public static Action OnScoreFadedOut;

    #endregion

    #region EnableScripts

    /// <summary>
    /// Initialize the score board visualization component.
    /// </summary>
    /// <param name="nickname">Nickname.</param>
    public void Initialize( string nickname )
    {
        SetPlayerText( nickname );
        crownSprite = crown.GetComponent<SpriteRenderer>();
        // The text's starting alpha is the reference value that all alpha ratios below are divided
        // by.
        originalAlpha = playerText.color.a;
        colorAlpha = originalAlpha;
    }

    /// <summary>
    /// Initialize the score board with the player who owns this and how much they have scored
    /// </summary>
    /// <param name="player">The player who owns this score board</param>
    /// <param name="score">The ammount of victories</param>
    public void InitScoreBoard( Players player, int score )
    {
        // The owner must be set before the light particle looks up the tank.
        SetOwner( player );
        SetScore( score );
        DeactivateCrown();
        scoreBoardLightParticle.Initialize( tanks.GetTank( owner ) );
        // Update uses lightParticles, so InitScoreBoard has to run before the first frame.
        lightParticles = scoreBoardLightParticle.GetComponentsInChildren<ParticleSystem>();
    }

    /// <summary>
    /// A setter to assign the owner/player of this score board
    /// </summary>
    /// <param name="player">The player enum to which this score board belongs to</param>
    public void SetOwner( Players player )
    {
        owner = player;
    }

    #endregion

    #region DisableScripts

    private void OnDisable()
    {
        scoreBoardLightParticle.Terminate( tanks.GetTank( owner ) );
    }

    #endregion

    #region UserInterface

    /// <summary>
    /// Assigns a TMPro element the given nickname
    /// </summary>
    /// <param name="name">Name.</param>
    private void SetPlayerText( string name )
    {
        playerText.SetText( name );
    }

    /// <summary>
    /// Sets the alpha of the UI elements to their original values and resets the timers
    /// </summary>
    private void ResetAlpha()
    {
        timer = 0f;
        colorAlpha = originalAlpha;
        fadedOut = false;

        Color newPlayerColor = playerText.color;
        newPlayerColor.a = originalAlpha;
        playerText.color = newPlayerColor;

        Color newScoreColor = scoreText.color;
        newScoreColor.a = originalAlpha;
        scoreText.color = newScoreColor;
    }

    #endregion

    #region PublicMethods

    /// <summary>
    /// Assign a new score to the score text
    /// </summary>
    /// <param name="score">The score with which to update the score text</param>
    public void SetScore( int score )
    {
        scoreText.SetText( score.ToString() );
        // A new score restarts the visibility timer, so the board shows again for another 10 s.
        ResetAlpha();
    }

    public void SetMaterial( Material mat )
    {
        playerMaterial = mat;
    }

    /// <summary>
    /// Turns on the crown that's on top of the score board
    /// </summary>
    public void ActivateCrown()
    {
        crown.SetActive( true );
    }

    /// <summary>
    /// Turns off the crown that's on top of the score board
    /// </summary>
    public void DeactivateCrown()
    {
        crown.SetActive( false );
    }

    #endregion

    private void Update()
    {
        timer += Time.deltaTime;

        if( timer > fadeOut )
        {
            if( !fadedOut )
            {
                // OnScoreFadedOut fires once per fade, because fadedOut blocks it until the next
                // ResetAlpha.
                if( colorAlpha > 0 )
                {
                    colorAlpha -= Time.deltaTime;
                }
                if( colorAlpha <= 0f )
                {
                    fadedOut = true;
                    colorAlpha = 0.0f;
                    OnScoreFadedOut?.Invoke(); 
                }

                Color crownColor = crownSprite.color;
                // The crown alpha is a ratio. It reaches 1 when colorAlpha equals originalAlpha.
                crownColor.a = colorAlpha / originalAlpha;
                crownSprite.color = crownColor;
            }
        }

        // Runs every frame and replaces the text colours with the player's silhouette colour, or
        // gray without a material, faded by the current ratio.
        Color silhouetteColor = Color.gray;
        if ( playerMaterial != null )
        {
            silhouetteColor = playerMaterial.GetColor("_SilhouetteColor");
        }
        silhouetteColor.a = colorAlpha / originalAlpha;
        scoreText.color = silhouetteColor;
        playerText.color = silhouetteColor;
        SetColorLightAlpha( colorAlpha / originalAlpha );
    }

    private void SetColorLightAlpha(float alpha)
    {
        for (int i = 0, count = lightParticles.Length; i < count; i++)
        {
            ParticleSystem.MainModule mainModule = lightParticles[i].main;
            Color startColor = mainModule.startColor.color;
            startColor.a = alpha;
            mainModule.startColor = startColor;
        }
    }

    public void Celebrate()
    {
        foreach (var particle in particles) particle.Play();

        ActivateCrown();
    }
}
