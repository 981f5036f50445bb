/*
 * Flips the ambient occlusion effect of an assigned post-processing profile on or off each time
 * the Z key is pressed; without a profile it does nothing.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class ToggleAmbientOcclusion : MonoBehaviour
{
    public PostProcessProfile ppp;

    // Update is called once per frame
    void Update()
    {
        if(ppp != null)
        {
            if (Input.GetKeyDown("z"))
            {
                ppp.GetSetting<AmbientOcclusion>().enabled.value = !ppp.GetSetting<AmbientOcclusion>().enabled.value;
            }
        }
    }
}
