/*
 * Merges level geometry into fewer meshes, one group per shared material. Renderers register
 * through AddMeshAndMaterial. When the level load sequence finishes, CombineMeshes builds one or
 * more combined meshes per material as children of this object, splitting before the vertex total
 * reaches the limit, and then disables the original renderers. When a level is instantiated,
 * InitOnLevelLoad destroys earlier combined children and clears all registrations, so
 * registrations belong to the level between those two events. All state is static, and only the
 * first instance survives, persisting across scenes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[System.Serializable]
public class MeshContainer
{
    public List<MeshFilter> meshes;
    public List<Material> materials;
    /// <summary>
    /// Stores the given material list itself and starts with an empty mesh list.
    /// </summary>
    public MeshContainer(List<Material> mat)
    {
        meshes = new List<MeshFilter>();
        materials = mat;
    }
}

public class CombineMeshManager : MonoBehaviour
{
    public static MeshFilter meshFilter = null;
    public static MeshRenderer meshRenderer = null;
    public static bool initialized = false;

    private static int maxVertexCount = 65536;

    private static Dictionary<Material, List<MeshFilter>> meshContainer = new Dictionary<Material, List<MeshFilter>>();
    private static List<MeshRenderer> renderersToDisable = new List<MeshRenderer>();

    void Awake ()
    {
        // A later instance destroys itself, so the static fields keep pointing at the first one.
        if (initialized)
        {
            Destroy(gameObject);
            return;
        }

        initialized = true;
        DontDestroyOnLoad(gameObject);

        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();

        LevelManager.OnInstantiateLevel += InitOnLevelLoad;
        LevelManager.OnLevelLoadSequenceDone += CombineMeshes;
    }

    public static void InitOnLevelLoad()
    {
        // Removes the combined meshes from the previous level, which were parented here by
        // CombineNewMesh.
        for (int i = meshRenderer.transform.childCount - 1; i > -1; i--)
        {
            Destroy(meshRenderer.transform.GetChild(i).gameObject);
        }

        meshContainer.Clear();
        renderersToDisable.Clear();
    }

    static void CombineMeshes()
    {
        TanknarokProfiler.BeginSample("Combine Meshes");

        foreach (KeyValuePair<Material, List<MeshFilter>> pair in meshContainer)
        {
            int totalVertexCount = 0;
            int vertexCount = pair.Value.Count;
            List<CombineInstance> combine = new List<CombineInstance>();

            // Loops over every registered filter for this material; filters without a shared mesh
            // are skipped.
            for (int i = 0; i < vertexCount; i++)
            {
                if (pair.Value[i].sharedMesh == null)
                {
                    continue;
                }

                totalVertexCount += pair.Value[i].sharedMesh.vertexCount;

                // Example: meshes of 40000 and 30000 vertices reach 70000, so the 40000 mesh is
                // combined alone, the total restarts at 30000, and the second mesh begins the next
                // chunk.
                if(totalVertexCount >= maxVertexCount)
                {
                    // Combine
                    CombineNewMesh(combine.ToArray(), pair.Key);

                    // Create a new entry for the rest of the meshes
                    combine.Clear();
                    totalVertexCount = pair.Value[i].sharedMesh.vertexCount;
                }


                if (pair.Value[i].sharedMesh != null)
                {
                    CombineInstance newInstance = new CombineInstance();
                    newInstance.mesh = pair.Value[i].sharedMesh;
                    // Bakes each mesh's world transform into the combined vertices.
                    newInstance.transform = pair.Value[i].transform.localToWorldMatrix;
                    combine.Add(newInstance);
                }
            }

            // Combine
            if(combine.Count > 0)
                CombineNewMesh(combine.ToArray(), pair.Key);

        }

        // Loop only enabled when mesh is completed
        int rendererCount = renderersToDisable.Count;
        // Runs after all combining, so the originals stay visible until their replacements exist.
        for (int i = 0; i < rendererCount; i++)
        {
            renderersToDisable[i].enabled = false;
        }

        TanknarokProfiler.EndSample();
    }

    static void CombineNewMesh(CombineInstance[] combine, Material material)
    {
        GameObject combinedMesh = new GameObject("Combined Mesh");
        MeshFilter newMeshFilter = combinedMesh.AddComponent<MeshFilter>();
        MeshRenderer newRenderer = combinedMesh.AddComponent<MeshRenderer>();
        // Parenting here lets the object survive scene loads with the manager and be removed by
        // InitOnLevelLoad.
        combinedMesh.transform.parent = meshFilter.transform;
        

        newMeshFilter.mesh = new Mesh();
        TanknarokProfiler.BeginSample("Combine Call");
        // Merges all instances into one submesh and applies their transforms.
        newMeshFilter.mesh.CombineMeshes(combine, true, true);
        TanknarokProfiler.EndSample();

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MESHCOMBINE))
            Debug.Log("<color=magenta>Combining mesh, vertex count: </color>" + newMeshFilter.mesh.vertexCount);

        if (newMeshFilter.mesh.vertexCount > maxVertexCount && TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.MESHCOMBINE))
            Debug.LogError("Combined mesh exeeds max mesh count! (" + newMeshFilter.mesh.vertexCount + " / " + maxVertexCount + ")");

        newRenderer.material = material;
    }

    public static void AddMeshAndMaterial(MeshRenderer renderer, MeshFilter meshFilter)
    {
        // Groups by the renderer's shared material, so every renderer using the same material ends
        // up in one group.
        if (!meshContainer.ContainsKey(renderer.sharedMaterial))
        {
            meshContainer.Add(renderer.sharedMaterial, new List<MeshFilter>());
        }

        meshContainer[renderer.sharedMaterial].Add(meshFilter);
        // Queued renderers are disabled only when CombineMeshes runs.
        renderersToDisable.Add(renderer);
    }
}
