using UnityEngine;

/// <summary>
/// Scrolls the texture of this object's material, as on a conveyor belt, by ScrollSpeed texture
/// units a second while enabled.
/// </summary>
public class MaterialScroller : MonoBehaviour
{
    public float ScrollSpeed { get; set; }

    private Material material;
    private Vector2 offset;

    private void Awake()
    {
        material = GetComponentInChildren<Renderer>().material;
    }

    private void Update()
    {
        offset.y = (offset.y + ScrollSpeed * Time.deltaTime) % 1f;
        material.mainTextureOffset = offset;
    }
}
