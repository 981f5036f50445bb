using UnityEngine;

/// <summary>
/// Paints its splat texture onto the ground splat map below it: once per TriggerSplat, or every
/// paintInterval seconds while set active (beams burning a trail).
/// </summary>
public class SplatTexturePainter : MonoBehaviour
{
    [SerializeField] private SplatTextureVariable splatTexture;
    [SerializeField] private float paintInterval = 0.1f;

    private bool painting;
    private bool ownTexture;
    private float timer;

    public void SetActive(bool value)
    {
        painting = value;
        timer = 0f;
    }

    public void TriggerSplat()
    {
        DrawToTexture.DrawSplatTexture(transform.position, transform.eulerAngles.y, splatTexture);
    }

    /// <summary>
    /// The tint is set on this painter's own copy of the settings, so other painters keep theirs.
    /// </summary>
    public void ChangeBrushTint(Color tint)
    {
        if (!ownTexture)
        {
            splatTexture = Instantiate(splatTexture);
            ownTexture = true;
        }

        splatTexture.brushTint = tint;
    }

    private void Update()
    {
        if (!painting)
        {
            return;
        }

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            timer = paintInterval;
            TriggerSplat();
        }
    }
}
