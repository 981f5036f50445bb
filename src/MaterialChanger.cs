/*
 * On Awake, gives the required MeshRenderer one material picked at random from the list, and
 * leaves it unchanged when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class MaterialChanger : MonoBehaviour
{
    [SerializeField]
    private List<Material> materials = new List<Material>();

    private MeshRenderer meshRenderer;

    private void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();

        SetRandomMaterial();
    }

    private void SetRandomMaterial()
    {
        if (materials.Count <= 0)
        {
            return;
        }

        int random;
        // Integer Random.Range excludes the maximum; with 3 materials the index is 0, 1 or 2.
        random = Random.Range(0, materials.Count);
        meshRenderer.material = materials[random];
    }
}
