/*
 * Inspector settings for painting with a brush texture: tint, a color-variation gradient, size and
 * size variation, a random rotation range, a stroke count limited to 1–4 in the inspector, and
 * strength in 0–1.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SplatTextureVariable", menuName = "Scriptable Object/Special/Graphics/SplatTexture", order = 1)]
public class SplatTextureVariable : ScriptableObject
{
    [Header("Paint settings")]
    public Texture2D brushTexture;
    public Color brushTint = Color.black;
    public Gradient colorVariation = new Gradient();
    public float brushSize = 1.0f;
    public float randomRotationRange = 360.0f;
    [Tooltip("This is how much the brush will vary in size, max size is always brush size")]
    public float brushSizeVariation = 1.0f;
    [Tooltip("This is how many times the brush will be drawn")]
    [Range(1, 4)]
    public int numStrokes = 1;
    [Range(0, 1)]
    public float brushStrength = 1;
}
