/*
 * Shows a smoothed frame time and frame rate, hidden at Start and toggled with F10. A static flag
 * keeps a single instance, and only the first instance clears that flag when destroyed.
 */
using TMPro;
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime = 0.0f;
    private static bool showFPS;
    private TextMeshProUGUI textComp;

    private static bool instanced;
    private bool isOriginal;

    // Start is called before the first frame update
    void Start()
    {
        if (instanced)
        {
            Destroy(gameObject);
            return;
        }
        
        instanced = true;
        isOriginal = true;
        
        textComp = GetComponent<TextMeshProUGUI>();
        ToggleFPSDisplay(false);
    }

    void OnDestroy()
    {
        if (isOriginal)
            instanced = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F10))
            ToggleFPSDisplay(!showFPS);
        
        // An exponential moving average: each frame moves deltaTime 10% toward the latest unscaled
        // frame time, so 0.020 moving toward 0.010 becomes 0.019.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;

        if (showFPS)
        {
            float msec = deltaTime * 1000.0f;
            // Example: a smoothed 0.016 s gives 16.0 ms and 62.5 fps before formatting.
            float fps = 1.0f / deltaTime;
            textComp.text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        }
    }

    private void ToggleFPSDisplay(bool toggle)
    {
        showFPS = toggle;
        textComp.enabled = showFPS;
    }
}
