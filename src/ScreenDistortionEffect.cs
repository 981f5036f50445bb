using UnityEngine;

/// <summary>
/// Distortion-effect, used for the bomb, simply a distortionmap
/// </summary>
[ExecuteInEditMode]
public class ScreenDistortionEffect : MonoBehaviour
{
    [SerializeField]
    private Material distortionEffect = null;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // A null material would make Blit run without an effect material.
        Graphics.Blit(source, destination, distortionEffect);
    }
}
