/*
 * Shows a shared float value as on-screen text, refreshed every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugTankMoveSpeed : MonoBehaviour
{
    public Text txt;
    public FloatVariable speed;
    private void Update()
    {
        txt.text = speed.Variable.ToString();
    }
}
