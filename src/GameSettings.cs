/*
 * Bundle of shared setting assets: volumes, points, health, screen shake and graphics as int
 * assets, two UI toggles as bool assets, and a post-processing profile.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[CreateAssetMenu(fileName = "Game Settings", menuName = "Scriptable Object/Special/Game Settings", order = 1)]
public class GameSettings : ScriptableObject
{
	[Header("Volume")]
	public IntVariable masterVolume;
    public IntVariable musicVolume, sfxVolume;

    [Header("Game")]
    public IntVariable maxPoints;
    public IntVariable maxHealth;
    public IntVariable screenShake;
    public IntVariable graphics;

    [Header("UI")]
    public BoolVariable powerupUI;
    public BoolVariable healthUI;

    [Header("Post Processing")]
    public PostProcessProfile postProcessingProfile;
}
