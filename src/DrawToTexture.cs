/*
 * Paints brush stamps into a shared splat render texture at world positions and can fade that
 * texture every frame. The static DrawSplatTexture raycasts down onto the ScorchMarkCollider
 * layer, reads the hit's texture coordinate and queues one pooled SplatTextureData per stroke.
 * Update drains that queue a limited number of entries per frame. For each entry it sets the draw
 * material's brush properties and blits through a temporary copy, then applies the fade material.
 * The queues, materials and layer mask are static and shared, so Initialize must run before any
 * draw call reaches Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawToTexture : MonoBehaviour
{
    /// <summary>
    /// Render target that collects all marks; its size and format also size the temporary copies,
    /// and Initialize binds it as the plane material's main texture.
    /// </summary>
    public CustomRenderTexture splatMap;

    [Header("Global settings")] [SerializeField]
    private float brushSizeMultiplier = 1f;

//liste af alle materials der skal bruges
    [SerializeField] private Shader cleanShader;
    [Header("Shaders and materials")] 
    [SerializeField] private Shader drawShader;
    [SerializeField] private Material planeMaterial;

    //FADING
    [Header("Fading")]
    [SerializeField]
    private bool fadeOverTime = true;

    [SerializeField]
    [Range(0, 1)]
    private float fadeStrength = .5f;

    [SerializeField] private Shader fadeShader;
    /// <summary>
    /// These hold the last values sent to the draw material, so PrepareDrawMaterial can skip a
    /// property call when a value repeats.
    /// </summary>
    private static Texture2D lastBrushTexture = null;
    private static float lastBrushSize = 0;
    private static float lastStrength = 0;
    private static Color lastBrushTint = Color.white;

    /// <summary>
    /// Pending strokes, applied first in first out; each applied entry moves to
    /// unusedSplatTextureData so later strokes can reuse it instead of allocating.
    /// </summary>
    private static readonly Queue<SplatTextureData> splatTextures = new Queue<SplatTextureData>();
    private static Queue<SplatTextureData> unusedSplatTextureData = new Queue<SplatTextureData>();
    private static Material drawMaterialStatic;
    private static Material fadeMaterialStatic;
    private static Material cleanMaterialStatic;
    private static LayerMask splatColliderLayer;
    /// <summary>
    /// One static hit result, reused by every raycast in DrawSplatTexture.
    /// </summary>
    private static RaycastHit hit;

    /// <summary>
    /// Cached property IDs avoid a string lookup on every stroke.
    /// </summary>
    private static readonly int brushPosID = Shader.PropertyToID("_BrushPos");
    private static readonly int brushID = Shader.PropertyToID("_Brush");
    private static readonly int brushTintID = Shader.PropertyToID("_BrushTint");
    private static readonly int brushSizeID = Shader.PropertyToID("_BrushSize");
    private static readonly int brushRotationID = Shader.PropertyToID("_BrushRotation");

    [Header("Performance")]
    [SerializeField]
    private int maxPaintOperationsPerFrame = 5;
    
    /// <summary>
    /// One queued stroke: target UV in x and y, base rotation, and the settings it came from.
    /// </summary>
    private class SplatTextureData
    {
        public Vector4 splatCoord;
        public float yRotation;
        public SplatTextureVariable splatTextureVariable;

        public SplatTextureData(Vector4 splatCoord, float yRotation, SplatTextureVariable splatTextureVariable)
        {
            Initialize(splatCoord, yRotation, splatTextureVariable);
        }

        /// <summary>
        /// Overwrites every field, so a pooled instance keeps nothing from its last use.
        /// </summary>
        public void Initialize(Vector4 splatCoord, float yRotation, SplatTextureVariable splatTextureVariable)
        {
            this.splatCoord = splatCoord;
            this.yRotation = yRotation;
            this.splatTextureVariable = splatTextureVariable;
        }
    }

    /// <summary>
    /// Until this runs, the static materials and the layer mask are unset.
    /// </summary>
    public void Initialize()
    {
        LevelManager.OnLevelUnloaded += CleanSplatMap;

        fadeMaterialStatic = new Material(fadeShader);
        fadeMaterialStatic.SetFloat("_FadeSpeed", fadeStrength);

        cleanMaterialStatic = new Material(cleanShader);

        drawMaterialStatic = new Material(drawShader);
        planeMaterial.SetTexture("_MainTex", splatMap);

        // Turns the layer index into a one-bit mask, so layer 8 would become 256.
        splatColliderLayer = (1 << LayerMask.NameToLayer("ScorchMarkCollider"));

        CleanSplatMap();
    }

    /// <summary>
    /// Reuses a pooled instance when one is free and allocates otherwise; either way the result is
    /// fully initialized.
    /// </summary>
    private static SplatTextureData GetAvailableSplatTextureData(Vector4 splatCoord, float yRotation, SplatTextureVariable splatTextureSettings)
    {
        SplatTextureData newSplatTextureData;

        if (unusedSplatTextureData.Count > 0)
        {
            newSplatTextureData = unusedSplatTextureData.Dequeue();
            newSplatTextureData.Initialize(splatCoord, yRotation, splatTextureSettings);
        }
        else
        {
            newSplatTextureData = new SplatTextureData(splatCoord, yRotation, splatTextureSettings);
        }

        return newSplatTextureData;
    }

    /// <summary>
    /// The ray starts 0.2 above hitPoint and reaches 3 units down, so it finds surfaces down to 2.8
    /// below the point; a miss queues nothing.
    /// </summary>
    public static void DrawSplatTexture(Vector3 hitPoint, float yRotation, SplatTextureVariable splatTextureVariable)
    {
        Vector3 raycastStartPos = hitPoint + Vector3.up * 0.2f;
        
        if (Physics.Raycast(new Ray(raycastStartPos, Vector3.down), out hit, 3f, splatColliderLayer))
        {
            Vector4 splatCoord = new Vector4(hit.textureCoord.x, hit.textureCoord.y, 0, 0);

            // Every stroke gets the same UV and rotation; strokes differ only by the random values
            // drawn in PrepareDrawMaterial.
            for (int i = 0; i < splatTextureVariable.numStrokes; i++)
            {
                splatTextures.Enqueue(GetAvailableSplatTextureData(splatCoord, yRotation, splatTextureVariable));
            }
        }
    }

    private void Update()
    {
        if (splatTextures.Count > 0)
        {
            UpdateRenderTexture(drawMaterialStatic);
        }

        if (fadeOverTime)
        {
            FadeSplatMap();
        }
    }

    /// <summary>
    /// Each pass copies the splat map into temp and blits it back through the material, so strokes
    /// in the same frame stack on each other.
    /// </summary>
    private void UpdateRenderTexture(Material material)
    {
        // A blit cannot read from the texture it writes to, so each stroke reads a fresh copy.
        var temp = RenderTexture.GetTemporary(splatMap.width, splatMap.height, 0, splatMap.format);

        int paintsPerformedThisFrame = 0;
        while (splatTextures.Count > 0 && paintsPerformedThisFrame < maxPaintOperationsPerFrame) 
        {
            Graphics.Blit(splatMap, temp);
            paintsPerformedThisFrame++;
            // The properties must be set before the second blit reads them.
            PrepareDrawMaterial(splatTextures.Dequeue());
            Graphics.Blit(temp, splatMap, material);
        }

        RenderTexture.ReleaseTemporary(temp);
    }

    public void CleanSplatMap()
    {
        // Drops pending strokes first, so nothing queued before the clean gets painted after it.
        splatTextures.Clear();
        UpdateRenderTextureSimple(cleanMaterialStatic);
    }

    public void ToggleFadeOverTime()
    {
        fadeOverTime = !fadeOverTime;
    }

    private void FadeSplatMap()
    {
        UpdateRenderTextureSimple(fadeMaterialStatic);
    }

    private void PrepareDrawMaterial(SplatTextureData data)
    {
        Texture2D brush = data.splatTextureVariable.brushTexture;
        Color brushTint = data.splatTextureVariable.brushTint;
        Gradient colorVariation = data.splatTextureVariable.colorVariation;
        float brushSizeVariation = data.splatTextureVariable.brushSizeVariation;
        float brushSize = data.splatTextureVariable.brushSize;
        float randomRotationRange = data.splatTextureVariable.randomRotationRange;

        // The entry goes back to the pool here, so it can be handed out again as soon as
        // DrawSplatTexture next runs.
        unusedSplatTextureData.Enqueue(data);

        drawMaterialStatic.SetVector(brushPosID, data.splatCoord);

        if (brush != lastBrushTexture)
        {
            drawMaterialStatic.SetTexture(brushID, brush);
            lastBrushTexture = brush;
        }

        // Multiplies the base tint by a random gradient sample; a white tint with a sample of (1,
        // 0.5, 0.5, 1) yields that sample.
        Color newBrushTint = brushTint * colorVariation.Evaluate(Random.Range(0f, 1f));
        if (newBrushTint != lastBrushTint)
        {
            drawMaterialStatic.SetVector(brushTintID, newBrushTint);
            lastBrushTint = newBrushTint;
        }

        float sizeVariation = Random.Range(0f, brushSizeVariation);
        // Size can only shrink: with size 1, variation 0.4 and multiplier 2 it lands between 1.2
        // and 2, and Max clamps negative results to zero.
        float newBrushSize =  Mathf.Max(0f, (brushSize - sizeVariation) * brushSizeMultiplier);

        if (newBrushSize != lastBrushSize)
        {
            drawMaterialStatic.SetFloat(brushSizeID, newBrushSize);
            lastBrushSize = newBrushSize;
        }

        // Always set, because the random offset, from 0 up to randomRotationRange, changes it
        // almost every stroke.
        drawMaterialStatic.SetFloat(brushRotationID, data.yRotation + Random.Range(0f, randomRotationRange));
    }

    /// <summary>
    /// Same copy-then-blit as UpdateRenderTexture, but as a single pass, used for cleaning and
    /// fading.
    /// </summary>
    private void UpdateRenderTextureSimple(Material material)
    {
        var temp = RenderTexture.GetTemporary(splatMap.width, splatMap.height, 0, splatMap.format);
        Graphics.Blit(splatMap, temp);
        Graphics.Blit(temp, splatMap, material);
        RenderTexture.ReleaseTemporary(temp);
    }
}
