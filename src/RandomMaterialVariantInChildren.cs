using UnityEngine;

// sets a random material variant for the material, in all child objects with the WSGradientColorHeight shader.

/// <summary>
/// This is used for the shards that are spawned when colliding with a skull.
/// </summary>
public class RandomMaterialVariantInChildren : MonoBehaviour
{
    [SerializeField]
    private int variant;

    MeshRenderer[] meshRenderers;
    MaterialPropertyBlock matProps;

    private void Awake()
    {
        // Children are gathered once, so renderers added later are not updated.
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        matProps = new MaterialPropertyBlock();
    }

    // set a new variant.
    void OnEnable()
    {
        SetRandomMaterialVariant();
    }

    private void SetRandomMaterialVariant()
    {
        // One value from 0 to 1023 is shared by all children. GetPropertyBlock refills the reused
        // block for each renderer.
        variant = Random.Range(0, 1024);
        foreach (MeshRenderer renderer in meshRenderers)
        {
            renderer.GetPropertyBlock(matProps);
            matProps.SetFloat("_Variant", variant);
            renderer.SetPropertyBlock(matProps);
        }
    }
}
