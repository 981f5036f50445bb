using UnityEngine;

//this class is on to which visual we find in the tank
public class OutlineMesh : MonoBehaviour
{
    /// <summary>
    /// Assigns the shared material, so no per-renderer material copy is made.
    /// </summary>
    public void SetMaterial(Material material)
    {
        GetComponent<MeshRenderer>().sharedMaterial = material;
    }
}
