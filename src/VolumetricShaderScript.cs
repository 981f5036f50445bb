/*
 * Before each render of the attached camera, including in the editor, publishes the camera's
 * position and axis directions as global shader vectors.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VolumetricShaderScript : MonoBehaviour
{
    void OnPreRender()
    {
        Shader.SetGlobalVector("_CamPos", transform.position);
        Shader.SetGlobalVector("_CamRight", transform.right);
        Shader.SetGlobalVector("_CamUp", transform.up);
        Shader.SetGlobalVector("_CamForward", transform.forward);
    }
}
