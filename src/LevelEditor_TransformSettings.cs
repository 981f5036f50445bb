/*
 * Copies a transform's position, rotation and scale into editor text fields, then shows overlays
 * that gray out rotation or scale when the object's settings forbid editing them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//changes the value of specified transform ui elements
public class LevelEditor_TransformSettings : MonoBehaviour
{
    [SerializeField] Text[] positionSetting;
    [SerializeField] Text[] rotationSetting;
    [SerializeField] Text[] scaleSetting;

    [SerializeField] GameObject grayOutRotation;
    [SerializeField] GameObject grayOutScale;

    /// <summary>
    /// Each Text array needs at least three entries, one per axis; rotation shows eulerAngles, so
    /// values are in 0–360 degrees.
    /// </summary>
    public void Init(Transform t, List<HeldObjectSettings> settings)
    {
        positionSetting[0].text = t.position.x.ToString();
        positionSetting[1].text = t.position.y.ToString();
        positionSetting[2].text = t.position.z.ToString();

        rotationSetting[0].text = t.transform.eulerAngles.x.ToString();
        rotationSetting[1].text = t.transform.eulerAngles.y.ToString();
        rotationSetting[2].text = t.transform.eulerAngles.z.ToString();

        scaleSetting[0].text = t.localScale.x.ToString();
        scaleSetting[1].text = t.localScale.y.ToString();
        scaleSetting[2].text = t.localScale.z.ToString();

        // Both overlays are hidden first so flags from a previously shown object don't carry over;
        // repeated entries change nothing.
        grayOutRotation.SetActive(false);
        grayOutScale.SetActive(false);

        foreach (HeldObjectSettings s in settings)
        {
            if(s == HeldObjectSettings.NoRotation) { grayOutRotation.SetActive(true); continue; }
            if (s == HeldObjectSettings.NoScale) { grayOutScale.SetActive(true); continue; }
        }
    }
}
