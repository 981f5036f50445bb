/*
 * Prepares a tank in the editor: it gives all part meshes the player material and all outline
 * meshes the outline material, puts the hierarchy on the Player layer, and sets tag and name from
 * the tank's player. InitializeAll runs these steps in order; each step can also be called on its
 * own.
 */
using UnityEngine;

[RequireComponent(typeof(TankProperties))]
public class TankEditorInitializer : MonoBehaviour
{
    private TankPropertiesContent tankProperties;
    private TankPartMesh[] tankPartMeshes;
    private OutlineMesh[] outlineMeshes;

    [SerializeField] private Transform tankVisualParent; 
    
    private void Start()
    {
        tankProperties = GetComponent<TankProperties>().Properties;
        tankPartMeshes = tankVisualParent.GetComponentsInChildren<TankPartMesh>();
        outlineMeshes = tankVisualParent.GetComponentsInChildren<OutlineMesh>();
    }

    public void InitializeAll()
    {
        ChangeMeshMaterials();

        ChangeOutlineMaterials();

        ChangeLayers();

        ChangeName();
    }

    public void ChangeName()
    {
        gameObject.name = "Tank_" + tankProperties.Player;
    }

    public void ChangeLayers()
    {
        ChangeLayer(transform);

        // The tag is the player value's text, so a tag with that name must exist in the project's
        // tag list.
        gameObject.tag = tankProperties.Player.ToString();
    }

    /// <summary>
    /// Objects already on InvisibleForCamera keep that layer; all others, including this root, move
    /// to Player. Children are visited even when their parent was skipped.
    /// </summary>
    private void ChangeLayer(Transform child)
    {
        if (child.gameObject.layer != LayerMask.NameToLayer("InvisibleForCamera"))
        {
            child.gameObject.layer = LayerMask.NameToLayer("Player");
        }

        foreach (Transform grandChild in child)
        {
            ChangeLayer(grandChild);
        }
    }

    public void ChangeMeshMaterials()
    {
        // Properties and meshes are fetched again here instead of relying on Start, so this works
        // when called before Start has run or after parts were added.
        tankProperties = GetComponent<TankProperties>().Properties;
        tankPartMeshes = tankVisualParent.GetComponentsInChildren<TankPartMesh>();
        foreach (TankPartMesh partMesh in tankPartMeshes)
        {
            partMesh.SetMaterial(tankProperties.PlayerMaterial);
        }
    }

    public void ChangeOutlineMaterials()
    {
        tankProperties = GetComponent<TankProperties>().Properties;
        outlineMeshes = tankVisualParent.GetComponentsInChildren<OutlineMesh>();
        foreach (OutlineMesh outlineMesh in outlineMeshes)
        {
            outlineMesh.SetMaterial(tankProperties.PlayerOutlineMaterial);
        }
    }
}
