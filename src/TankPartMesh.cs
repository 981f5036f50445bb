using UnityEngine;

//this class is on a mesh we find in the actual tank
public class TankPartMesh : MonoBehaviour
{
    /// <summary>
    /// Assigns the shared material, so no per-renderer material copy is made.
    /// </summary>
    public void SetMaterial(Material material)
    {
        GetComponent<MeshRenderer>().sharedMaterial = material;
    }

}
