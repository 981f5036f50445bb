/*
 * On Awake, picks one material at random and gives it to every MeshRenderer found on this object
 * and its children. An empty list leaves the renderers unchanged and logs a warning when general
 * logging is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialChangerManager : MonoBehaviour
{
    [SerializeField]
    private List<Material> materials = new List<Material>();

    private MeshRenderer[] meshRenderers;

    private void Awake()
    {
        meshRenderers = GetComponentsInChildren<MeshRenderer>();

        SetRandomMaterial();
    }

    private void SetRandomMaterial()
    {
        if (materials.Count <= 0)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.GENERAL))
            {
                Debug.LogWarning("MaterialChanger is missing a list of materials");
            }

            return;
        }

        int random;
        // One draw is shared, so all renderers end up with the same material.
        random = Random.Range(0, materials.Count);

        for (int i = 0; i < meshRenderers.Length; i++)
        {
            meshRenderers[i].material = materials[random];
        }
    }
}
