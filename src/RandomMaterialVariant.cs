using UnityEngine;

// sets a random material variant for the material, but using a material property instead of a material instance.

[RequireComponent(typeof(Renderer))]
public class RandomMaterialVariant : MonoBehaviour
{

    [SerializeField]
    private bool randomizeOnEnable = true;
    [SerializeField]
    private int variant;
    private MaterialPropertyBlock matProps;
    private new Renderer renderer;

    private void Awake()
    {
        renderer = GetComponent<Renderer>();
        matProps = new MaterialPropertyBlock();
    }

    // randomize the variant
    void OnEnable()
    {
        // When randomizing is off, the serialized variant set in the Inspector is used.
        if (randomizeOnEnable)
        {
            // The integer overload excludes the upper bound, giving 0 to 1023.
            variant = Random.Range(0, 1024);
        }

        UpdateMaterialVariant();
    }

    private void UpdateMaterialVariant()
    {
        // Reads the current block first so other block properties survive, and the shared material
        // is not instanced.
        renderer.GetPropertyBlock(matProps);
        matProps.SetFloat("_Variant", variant);
        renderer.SetPropertyBlock(matProps);
    }
}
