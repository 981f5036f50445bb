using UnityEngine;

/// <summary>
/// Editor utility script for overriding material properties on the prefab and letting
/// us edit their values directly.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class MaterialPropertyOverride : MonoBehaviour {

    private MaterialPropertyBlock matProps;
    private new Renderer renderer;

    [SerializeField]
    private float offsetX;
    [SerializeField]
    private float offsetY;

    private void Awake()
    {
        renderer = GetComponent<Renderer>();
        matProps = new MaterialPropertyBlock();
    }

    /// <summary>
    /// Offsets are applied only on enable; changing them at runtime needs a re-enable.
    /// </summary>
    void OnEnable () {
        UpdateMaterialOffset(offsetX, offsetY);
    }

    /// <summary>
    /// Reads the current block first so other block properties survive, and the shared material is
    /// not instanced.
    /// </summary>
    private void UpdateMaterialOffset(float offsetX, float offsetY)
    {
        renderer.GetPropertyBlock(matProps);
        matProps.SetFloat("_OffsetX", offsetX);
        matProps.SetFloat("_OffsetY", offsetY);
        renderer.SetPropertyBlock(matProps);
    }
}
