/*
 * Registers its renderer and mesh filter with CombineMeshManager in Awake, during play only, so
 * edit-mode execution never queues meshes for combining.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class CombineMeshBehaviour : MonoBehaviour {
    [SerializeField] private MeshFilter mesh = null;
    [SerializeField] private MeshRenderer material = null;

    public MeshFilter GetMesh
    {
        get { return mesh; }
    }

    public MeshRenderer GetMaterial
    {
        get { return material; }
    }

    void Awake () {
        if(Application.isPlaying)
            CombineMeshManager.AddMeshAndMaterial(material, mesh);
	}
}
