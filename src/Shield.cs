/*
 * Shows the shield by enabling its MeshRenderer. Initialize must run before Activate.
 */
using UnityEngine;

// UTILITY SCRIPT
public class Shield : MonoBehaviour {
    private MeshRenderer meshRenderer;
    public void Initialize() {
        meshRenderer = GetComponent<MeshRenderer>();
    }
    public void Activate() {
        meshRenderer.enabled = true;
    }
    public void Deactivate() {
    }
}
